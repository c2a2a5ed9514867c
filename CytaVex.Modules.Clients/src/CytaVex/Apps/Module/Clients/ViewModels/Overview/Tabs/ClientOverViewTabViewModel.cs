using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Apps.Module.Clients.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Clients;
using CytaVex.Crm;
using CytaVex.Sales;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Clients.ViewModels.Overview.Tabs;

/// <summary>
///     Une ligne du résumé devis — la card <see cref="ClientOverViewTabViewModel.Quotes" />
///     de l'onglet Vue d'ensemble. L'objet est le bien du devis, le prix le
///     <see cref="QuoteDto.ProposedPrice" />, la validité <see cref="QuoteDto.ValidUntil" />.
/// </summary>
public sealed class ClientQuoteRow
{
    private QuoteDto dto;

    /// <summary>Crée la ligne à partir de la DTO du devis.</summary>
    public ClientQuoteRow(QuoteDto dto)
    {
        this.dto = dto;
    }

    /// <summary>Numéro du devis, <c>Brouillon</c> avant numérotation.</summary>
    public string Number => string.IsNullOrEmpty(dto.Number) ? "Brouillon" : dto.Number;

    /// <summary>Libellé du bien du devis.</summary>
    public string PropertyLabel => dto.PropertyLabel;

    /// <summary>Prix proposé, formaté selon les paramètres régionaux.</summary>
    public string PriceText => Money.Format(dto.ProposedPrice);

    /// <summary>Date de fin de validité.</summary>
    public string ValidUntilText =>
        dto.ValidUntil.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);

    /// <summary>Libellé traduit du statut du devis.</summary>
    public string StatusLabel => LanguageLocalizer.Instance[$"QuoteStatus_{dto.Status}"];

    /// <summary>Clé de ressource de la couleur d'accent du statut.</summary>
    public string AccentBrushKey =>
        dto.Status switch
        {
            QuoteStatus.Draft => "GrayBrush",
            QuoteStatus.Sent => "BlueBrush",
            QuoteStatus.Accepted => "GreenBrush",
            QuoteStatus.Converted => "GoldBrush",
            _ => "RedBrush"
        };

    /// <summary>Clé de ressource du fond doux de la puce de statut.</summary>
    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);

    /// <summary>Clé de ressource de la couleur du texte de la puce de statut.</summary>
    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);
}

/// <summary>
///     Onglet <c>Vue d'ensemble</c> : les informations du contact, le résumé de son activité
///     ainsi que les liens passerelles vers les onglets d'objets connexes.
///     Chargement différé : le client est résolu dans <c>OnLoadAsync</c>.
/// </summary>
public class ClientOverViewTabViewModel : LazyLoadedViewModelBase
{
    private readonly IClientAppService _clientAppService;

    private readonly ClientOverviewViewModel _parentVm;

    /// <summary>Crée l'onglet de la vue d'ensemble du contact.</summary>
    /// <param name="clientAppService">Service de chargement du contact.</param>
    /// <param name="parentVm">Vue d'ensemble du contact parente.</param>
    public ClientOverViewTabViewModel(IClientAppService clientAppService, ClientOverviewViewModel parentVm)
    {
        // Quotes starts empty so HasQuotes can read Count before the summary loads.
        Quotes = [];
        _clientAppService = clientAppService;
        _parentVm = parentVm;
        BeginLoading();
    }

    /// <summary>
    ///     Charge le contact ciblé par la vue d'ensemble.
    /// </summary>
    protected override async Task OnLoadAsync()
    {
        // The contact is fetched again from the service by the parent's client id rather than
        // reused from the parent. A failure here is not caught in this method, and the summary is
        // then not loaded.
        Client = ClientModel.ToClientModel(await _clientAppService.GetClientByIdAsync(_parentVm.Client.Dto.Id));
        // The summary is loaded only after the contact has loaded successfully.
        await LoadSummaryAsync();
    }

    /// <summary>
    ///     Résumé de l'activité du contact : ses affaires en cours, les décomptes de ses
    ///     biens par type et la liste de ses devis.
    /// </summary>
    private async Task LoadSummaryAsync()
    {
        // Échec attrapé et journalisé.
        try
        {
            // The three steps run in order inside a single try. If an earlier call throws, the
            // later counts and quotes keep their previous values.
            var deals = await ApplicationServiceProvider.ResolveService<IDealAppService>()
                .GetForClientAsync(_parentVm.Id);
            // Only deals with IsOpen are counted; closed ones are fetched but ignored.
            OpenDealCount = deals.Count(deal => deal.IsOpen);

            // Décomptes sur les biens chargés par l'onglet Biens — on s'assure d'abord
            // de son chargement.
            await _parentVm.Properties.EnsureLoadedAsync();
            // The counts read the Properties tab's list, so they reflect exactly what that tab has
            // loaded.
            ApartmentCount = _parentVm.Properties.CountOf(PropertyKind.Apartment);
            PremiseCount = _parentVm.Properties.CountOf(PropertyKind.Premise);
            ParkingCount = _parentVm.Properties.CountOf(PropertyKind.Parking);

            // Liste complète des devis du contact, sans pagination.
            var dtos = await ApplicationServiceProvider.ResolveService<IQuoteAppService>()
                .GetForClientAsync(_parentVm.Id);
            // The list is replaced as a whole, then HasQuotes is raised, because it is derived
            // from Quotes and raises nothing itself.
            Quotes = new ObservableCollection<ClientQuoteRow>(dtos.Select(q => new ClientQuoteRow(q)));
            this.RaisePropertyChanged(nameof(HasQuotes));
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement du résumé du contact {ClientId}", _parentVm.Id);
        }
    }

    /// <summary>Devis du contact, alimentent le résumé de l'onglet Vue d'ensemble.</summary>
    [Reactive]
    public ObservableCollection<ClientQuoteRow> Quotes
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>
    ///     Au moins un devis du contact — pilote l'état vide de la card Devis.
    /// </summary>
    public bool HasQuotes => Quotes.Count > 0;

    /// <summary>Contact chargé à l'ouverture de la vue d'ensemble.</summary>
    [Reactive]
    public ClientModel? Client
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>
    ///     Affaires en cours du contact, alimente l'encart résumé de la vue d'ensemble.
    /// </summary>
    [Reactive]
    public int OpenDealCount
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>
    ///     Nombre d'appartements du contact dans les biens chargés par l'onglet Biens.
    /// </summary>
    [Reactive]
    public int ApartmentCount
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>Nombre de locaux du contact.</summary>
    [Reactive]
    public int PremiseCount
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>Nombre de parkings du contact, tirés du même chargement que la liste des biens.</summary>
    [Reactive]
    public int ParkingCount
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>
    ///     Sélecteur d'onglet des liens passerelles : paramètre la clé de l'onglet de destination.
    /// </summary>
    public ReactiveCommand<string, Unit> OpenTabCommand
    {
        get
        {
            return ReactiveCommand.Create<string>(OpenTab);
        }
    }

    /// <summary>Ouvre l'onglet du contact correspondant à la clé passée en paramètre.</summary>
    private void OpenTab(string tabKey)
    {
        // The key must match a ClientTab member name; Enum.TryParse is case-sensitive here, and
        // unknown keys are ignored silently.
        if (Enum.TryParse<ClientTab>(tabKey, out var destination))
            _parentVm.ShowTab(destination);
    }
}
