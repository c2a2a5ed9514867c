using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Accounting;
using CytaVex.Lists;
using CytaVex.Modularity;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Clients.ViewModels.Overview.Tabs;

/// <summary>
///     Une ligne de facture de l'onglet Factures de la vue d'ensemble d'un contact : le
///     numéro, la date, le statut, le total, le solde dû par le contact.
/// </summary>
public sealed class ClientInvoiceRow
{
    /// <summary>Crée la ligne à partir de la DTO de la facture.</summary>
    public ClientInvoiceRow(InvoiceDto dto)
    {
        Dto = dto;
    }

    /// <summary>Facture sous-jacente (ouverture de la fiche).</summary>
    public InvoiceDto Dto { get; }

    /// <summary>Numéro légal, <c>—</c> tant que le brouillon n'est pas émis.</summary>
    public string Number => string.IsNullOrEmpty(Dto.Number) ? "—" : Dto.Number;

    /// <summary>Date d'établissement, formatée à la culture courante.</summary>
    public string DateText => Dto.Date.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);

    /// <summary>Montant total TTC, format d'argent.</summary>
    public string TotalText => Money.Exact(Dto.TotalInclTax);

    /// <summary>Reste à recevoir du contact, format d'argent.</summary>
    public string OutstandingText => Money.Exact(Dto.Outstanding);

    /// <summary>Un solde est encore dû et la facture n'est pas annulée.</summary>
    public bool HasOutstanding => Dto.Outstanding > 0 && Dto.Status != InvoiceStatus.Void;

    /// <summary>Libellé du statut, traduit dans la langue active.</summary>
    public string StatusLabel => LanguageLocalizer.Instance[$"Invoice{Dto.Status}"];

    /// <summary>Clé de ressource de la couleur d'accent du statut.</summary>
    public string AccentBrushKey =>
        Dto.Status switch
        {
            InvoiceStatus.Draft => "GrayBrush",
            InvoiceStatus.Sent => "BlueBrush",
            InvoiceStatus.Paid => "GreenBrush",
            _ => "RedBrush"
        };

    /// <summary>Clé de ressource du fond doux de la puce de statut.</summary>
    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);

    /// <summary>Clé de ressource de la couleur du texte de la puce de statut.</summary>
    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);
}

/// <summary>
///     Onglet <c>Factures</c> du contact : la liste paginée et triable de ses factures, le
///     total facturé et le solde dû, rechargement au retour de la fiche d'une facture.
/// </summary>
public class ClientInvoicesTabViewModel : PagedListViewModelBase
{
    private readonly IInvoiceAppService _invoices;
    private readonly ClientOverviewViewModel _parentVm;

    /// <summary>Factures de l'onglet chargées du serveur, avant la tranche de la page.</summary>
    private List<ClientInvoiceRow> _filtered = [];

    /// <summary>Crée l'onglet des factures du contact de la vue d'ensemble.</summary>
    /// <param name="invoices">Service des factures de facturation.</param>
    /// <param name="parentVm">Vue d'ensemble du contact (son identifiant et ses onglets).</param>
    public ClientInvoicesTabViewModel(IInvoiceAppService invoices, ClientOverviewViewModel parentVm)
    {
        _invoices = invoices;
        _parentVm = parentVm;
        Columns = DeclareColumns();

        OpenCommand = ReactiveCommand.CreateFromTask<ClientInvoiceRow>(async row =>
        {
            var entities = ApplicationServiceProvider.ResolveService<IEntityUi>();
            // A null row, or a user who may not open invoices, makes the command do nothing and
            // skips the reload.
            if (row is null || !entities.CanOpen("invoice")) return;

            // Au retour de la fiche, les factures sont rechargées
            await entities.OpenDetailAsync(new EntityRef("invoice", row.Dto.Id));
            // The reload runs the full load again, so the tab returns to page one and the totals
            // are recomputed.
            await OnLoadAsync();
        });

        RefreshCommand = ReactiveCommand.CreateFromTask(() => OnLoadAsync());

        BeginLoading();
    }

    /// <summary>Factures visibles sur la page courante, dans l'ordre de tri.</summary>
    [Reactive]
    public ObservableCollection<ClientInvoiceRow> Invoices
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>Au moins une facture dans l'onglet — pilote l'état vide.</summary>
    public bool HasInvoices => _filtered.Count > 0;

    /// <summary>Total facturé du contact, format d'argent (factures annulées exclues).</summary>
    [Reactive]
    public string? TotalText
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>Solde encore dû par le contact, format d'argent.</summary>
    [Reactive]
    public string? OutstandingText
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>Entités surveillées : les factures du contact.</summary>
    protected override IReadOnlyCollection<string> WatchedEntities => new[] { "Invoice" };

    /// <summary>Ouvre la fiche de la facture dans un onglet dédié du workbench.</summary>
    public ReactiveCommand<ClientInvoiceRow, Unit> OpenCommand { get; }

    /// <summary>Rejoue la récupération pour reprendre un chargement qui a échoué.</summary>
    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    /// <summary>
    ///     Charge les factures du contact, affiche la première page, remplit les totaux.
    /// </summary>
    protected override async Task OnLoadAsync()
    {
        // The previous error is cleared first so that a successful retry does not leave the old
        // message visible.
        ClearLoadError();
        try
        {
            var dtos = await _invoices.GetForClientAsync(_parentVm.Id);
            _filtered = dtos.Select(i => new ClientInvoiceRow(i)).ToList();
            // Every load restarts at page one, whatever page was shown before.
            CurrentPage = 1;
            // Slicing happens before the totals, so the list appears even if a later step throws.
            Slice();

            // The totals are summed from the raw DTOs and leave out void invoices. For example,
            // invoices of 100 and 50 where the 50 one is void give a total of 100.
            TotalText = Money.Exact(dtos
                .Where(i => i.Status != InvoiceStatus.Void)
                .Sum(i => i.TotalInclTax));
            // The outstanding total also leaves out void invoices, which matches HasOutstanding on
            // each row.
            OutstandingText = Money.Exact(dtos
                .Where(i => i.Status != InvoiceStatus.Void)
                .Sum(i => i.Outstanding));
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement des factures du client {ClientId}", _parentVm.Id);
            // The exception message is passed to the localizer as a resource key, not shown as raw
            // text.
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    /// <summary>
    ///     Changement de page : re-tranche la liste déjà chargée, sans rappel au service de
    ///     facturation.
    /// </summary>
    protected override Task LoadPageAsync()
    {
        Slice();
        return Task.CompletedTask;
    }

    /// <summary>Tranche la liste triée, affiche la page courante.</summary>
    private void Slice()
    {
        // Sorting is redone on every slice, so a change of sort column applies on the next page
        // change without a new server call. _filtered keeps its load order.
        var ordered = Order(_filtered);
        // This is the same page reset as in the documents tab. With 12 invoices, a page size of 10
        // and page 3, the skip is 20, so page 1 is shown.
        if (CurrentPage > 1 && PageSkipCount >= ordered.Count)
            CurrentPage = 1;
        var page = ordered.Skip(PageSkipCount).Take(PageSize).ToList();
        Invoices = new ObservableCollection<ClientInvoiceRow>(page);
        UpdatePagingTotals(ordered.Count, page.Count);
        this.RaisePropertyChanged(nameof(HasInvoices));
    }

    /// <summary>Ordonne les lignes selon la colonne triée, à défaut par date.</summary>
    private List<ClientInvoiceRow> Order(List<ClientInvoiceRow> rows)
    {
        // With no effective sort, the result is ascending by date, because descending defaults to
        // false and the null key falls to the date branch.
        var sort = Columns.EffectiveSort;
        var descending = sort?.IsDescending ?? false;
        // These keys must match the ColumnOption keys in DeclareColumns. Any key not matched here
        // sorts by date.
        return (sort?.Key) switch
        {
            nameof(ClientInvoiceRow.Number) => (descending
                    ? rows.OrderByDescending(row => row.Dto.Number ?? string.Empty)
                    : rows.OrderBy(row => row.Dto.Number ?? string.Empty))
                .ToList(),

            "Status" => (descending
                    ? rows.OrderByDescending(row => row.Dto.Status)
                    : rows.OrderBy(row => row.Dto.Status))
                .ToList(),

            "Total" => (descending
                    ? rows.OrderByDescending(row => row.Dto.TotalInclTax)
                    : rows.OrderBy(row => row.Dto.TotalInclTax))
                .ToList(),

            "Outstanding" => (descending
                    ? rows.OrderByDescending(row => row.Dto.Outstanding)
                    : rows.OrderBy(row => row.Dto.Outstanding))
                .ToList(),

            _ => (descending
                    ? rows.OrderByDescending(row => row.Dto.Date)
                    : rows.OrderBy(row => row.Dto.Date))
                .ToList()
        };
    }

    /// <summary>Le jeu de colonnes triables de l'onglet Factures, date en tête plus récentes d'abord.</summary>
    private static ListColumnSet DeclareColumns()
    {
        // The option keys here are the keys Order switches on. Renaming one side only makes that
        // column fall back to sorting by date.
        return new ListColumnSet(
            "ClientInvoices",
            "Date",
            true,
            new ColumnOption(nameof(ClientInvoiceRow.Number), nameof(InvoiceDto.Number), true, true, true),
            new ColumnOption("Date", nameof(InvoiceDto.Date), true, false, true),
            new ColumnOption("Status", nameof(InvoiceDto.Status), true, false, true),
            new ColumnOption("Total", nameof(InvoiceDto.TotalInclTax), true, false, true),
            new ColumnOption("Outstanding", "StatementOutstanding", true, false, true));
    }
}
