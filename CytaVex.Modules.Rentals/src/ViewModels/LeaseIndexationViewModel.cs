using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Rentals;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Rentals.ViewModels;

/// <summary>
/// Panneau de revalorisation d'un bail : propose les avenants d'indexation dus et
/// permet de les accepter (loyer mis à jour) ou de les refuser avec un motif.
/// </summary>
public class LeaseIndexationViewModel : LazyLoadedViewModelBase
{
    private readonly ILeaseIndexationAppService _indexation;
    private readonly LeaseIndexationContext _context;

    public LeaseIndexationViewModel(ILeaseIndexationAppService indexation, LeaseIndexationContext context)
    {
        _indexation = indexation;
        _context = context;

        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<LeaseIndexationViewModel>());
        ApplyCommand = ReactiveCommand.CreateFromTask<LeaseAmendmentRow>(ApplyAsync);
        // This only switches the row into decline mode; nothing reaches the service until
        // ConfirmDeclineCommand runs.
        BeginDeclineCommand = ReactiveCommand.Create<LeaseAmendmentRow>(row => row.IsDeclining = true);
        ConfirmDeclineCommand = ReactiveCommand.CreateFromTask<LeaseAmendmentRow>(DeclineAsync);

        BeginLoading();
    }

    public string Title => string.Format(LanguageLocalizer.Instance["LeaseIndexationTitleFormat"],
        _context.LeaseNumber, _context.TenantName);

    [Reactive] public ObservableCollection<LeaseAmendmentRow> Amendments { get; set; } = new();
    public bool HasAmendments => Amendments.Count > 0;

    /// <summary>Bail avec indexation annuelle active (pourcentage strictement positif).</summary>
    private bool IsIndexed => _context.AnnualIndexationPercent is > 0;

    /// <summary>
    /// Texte de l'état vide : bail non indexé, sinon aucun avenant à traiter.
    /// </summary>
    public string EmptyText
    {
        get
        {
            if (HasAmendments)
                return string.Empty;

            // A null, zero or negative percentage counts as a lease without an indexation clause.
            return IsIndexed
                ? LanguageLocalizer.Instance["LeaseIndexationEmpty"]
                : LanguageLocalizer.Instance["LeaseIndexationNoClause"];
        }
    }

    /// <summary>Vrai si au moins un avenant a été accepté : les baux/loyers ont changé.</summary>
    public bool RentsChanged { get; private set; }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    public ReactiveCommand<LeaseAmendmentRow, Unit> ApplyCommand { get; }
    public ReactiveCommand<LeaseAmendmentRow, Unit> BeginDeclineCommand { get; }
    public ReactiveCommand<LeaseAmendmentRow, Unit> ConfirmDeclineCommand { get; }

    protected override async Task OnLoadAsync()
    {
        // Crée les avenants dus avant de charger ceux du bail.
        await _indexation.ProposeDueAsync();
        // Reloading runs after ProposeDueAsync so that amendments created just now are listed as
        // well.
        await ReloadAsync();
    }

    private async Task ReloadAsync()
    {
        var dtos = await _indexation.GetForLeaseAsync(_context.LeaseId);
        // A new collection is assigned instead of refilling the old one, so bindings pick up the
        // replacement through the reactive setter.
        Amendments = new ObservableCollection<LeaseAmendmentRow>(dtos.Select(dto => new LeaseAmendmentRow(dto)));
        // HasAmendments and EmptyText are computed from Amendments and raise no change of their
        // own, so both must be raised after every reload.
        this.RaisePropertyChanged(nameof(HasAmendments));
        this.RaisePropertyChanged(nameof(EmptyText));
    }

    private async Task ApplyAsync(LeaseAmendmentRow row)
    {
        try
        {
            await _indexation.ApplyAsync(row.Dto.Id);
            // Set only after the service call succeeds, and before the reload, so the flag stays
            // true even if the reload then fails.
            RentsChanged = true;
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            // The exception message is used as a localization key, not shown as raw text.
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    private async Task DeclineAsync(LeaseAmendmentRow row)
    {
        try
        {
            // The reason is passed as entered; this method does not check it for null or empty.
            await _indexation.DeclineAsync(row.Dto.Id, row.DeclineReason);
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }
}
