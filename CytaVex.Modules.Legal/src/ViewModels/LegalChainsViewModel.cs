/*
 * Shows a paged, filterable list of legal chains. Any change to the step, notary, late-only or
 * search value triggers a throttled reload from ILegalChainService. The result is narrowed by a
 * local text search and stored in _all, and Slice then copies the current page into Chains. The
 * base class asks for page changes through LoadPageAsync and for loads through OnLoadAsync.
 * Commands open sliding panels for a chain's detail and for the notary, FGCMPI and mortgage
 * registries, and closing the detail or notary panel refreshes the matching data.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Legal;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Legal.ViewModels;

/// <summary>
/// Écran « Juridique » : liste filtrable des chaînes, avec indicateurs de retard
/// et lancement de la procédure FGCMPI.
/// </summary>
public class LegalChainsViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly ILegalChainService _legal;
    /// <summary>
    /// Holds the whole searched result of the last successful load. Slice pages from it, so it must
    /// be replaced before Slice runs.
    /// </summary>
    private List<LegalChainDto> _all = [];

    #region Constructors

    public LegalChainsViewModel(ILegalChainService legal, IScreen? screen = null)
    {
        _legal = legal;

        HostScreen = screen;

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        OpenCommand = ReactiveCommand.CreateFromTask<LegalChainRow>(OpenAsync);
        FgcmpiCommand = ReactiveCommand.CreateFromTask(OpenFgcmpiAsync);
        NotariesCommand = ReactiveCommand.CreateFromTask(OpenNotariesAsync);
        MortgagesCommand   = ReactiveCommand.CreateFromTask(OpenMortgagesAsync);

        // Les filtres re-interrogent le serveur ; la recherche plein texte s'applique localement.
        this.WhenAnyValue(x => x.StepFilter, x => x.NotaryFilter, x => x.LateOnly, x => x.Search)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(filters =>
            {
                // The new result set starts on its first page. The 150 ms throttle merges rapid
                // changes, such as typing, into one reload.
                CurrentPage = 1;
                // The task is discarded on purpose because LoadAsync catches and reports its own
                // errors.
                _ = LoadAsync();
            });

        CurrentPage = 1;
        BeginLoading();
    }

    #endregion

    #region Properties & Fields - Public

    public IScreen? HostScreen { get; }

    /// <summary>
    /// Returns the first five characters of a new GUID, so the value changes on every read.
    /// </summary>
    public string? UrlPathSegment => Guid.NewGuid().ToString().Substring(0, 5);

    /// <summary>Étapes proposées par le filtre (null = toutes).</summary>
    public IEnumerable<LegalStepKind?> Steps { get; } = [null, .. Enum.GetValues<LegalStepKind>()];

    [Reactive] public LegalStepKind? StepFilter { get; set; }
    [Reactive] public List<NotaryDto> Notaries { get; set; } = [];
    [Reactive] public NotaryDto? NotaryFilter { get; set; }
    [Reactive] public bool LateOnly { get; set; }
    [Reactive] public string Search { get; set; } = string.Empty;

    [Reactive] public ObservableCollection<LegalChainRow> Chains { get; set; } = [];
    [Reactive] public string SummaryText { get; set; } = string.Empty;
    /// <summary>
    /// This value is computed and raises no change notification of its own. Slice and Raise raise
    /// it by hand after Chains changes.
    /// </summary>
    public bool HasChains => Chains.Count > 0;

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<LegalChainRow, Unit> OpenCommand { get; }
    public ReactiveCommand<Unit, Unit> FgcmpiCommand { get; }
    public ReactiveCommand<Unit, Unit> NotariesCommand { get; }
    public ReactiveCommand<Unit, Unit> MortgagesCommand { get; }

    #endregion

    #region Methods - Protected

    protected override IReadOnlyCollection<string> WatchedEntities => ["LegalChain"];

    protected override Task OnLoadAsync() => LoadAsync();

    /// <summary>
    /// Page changes only re-slice the cached _all and never query the server.
    /// </summary>
    protected override Task LoadPageAsync()
    {
        Slice();
        return Task.CompletedTask;
    }
    #endregion

    #region Methods - Private

    /// <summary>Interroge le serveur sur les filtres courants, puis applique la recherche locale.</summary>
    private async Task LoadAsync()
    {
        ClearLoadError();

        try
        {
            // Les référentiels ne se rechargent que s'ils sont encore vides (premier passage).
            if (Notaries.Count == 0)
            {
                // Notaries are fetched only while the list is empty, which is normally on the
                // first load. OpenNotariesAsync reloads them after the registry closes.
                Notaries     = await _legal.GetNotariesAsync(false);
            }

            // Closed chains are always requested. A null NotaryFilter adds no notary constraint.
            List<LegalChainDto> chains = await _legal.GetChainsAsync(new LegalChainFilterDto
            {
                CurrentStep = StepFilter,
                NotaryId    = NotaryFilter?.Id,
                LateOnly    = LateOnly,
                IncludeClosed = true
            });

            string search = Search.Trim();

            // A blank or whitespace-only search skips local filtering. For example, " dup "
            // becomes "dup" and matches a client named "Dupont" regardless of case.
            if (search.Length > 0)
            {
                chains = chains
                    .Where(row => row.ApartmentName.Contains(search, StringComparison.OrdinalIgnoreCase)
                               || row.ClientName.Contains(search, StringComparison.OrdinalIgnoreCase))
                    .ToList();
            }

            _all = chains;
            // The counts cover the whole searched result, not only the visible page. For example,
            // 3 active and 1 late chain give the plural and singular sentences joined by " · ".
            SummaryText = Plural.Sentence(chains.Count(row => row.Status == LegalChainStatus.Active), "LegalActiveOne", "LegalActiveMany")
                + " · "
                + Plural.Sentence(chains.Count(row => row.IsLate), "LegalLateOne", "LegalLateMany");
            Slice();
            Raise();
        }
        catch (Exception error)
        {
            // On failure, _all and Chains keep their previous contents, and the exception message
            // is used as a localization key.
            AppLog.Error(error, "Chargement des chaînes juridiques");
            DisplayError(LanguageLocalizer.Instance[error.Message]);
            Raise();
            DisplayLoadError(LanguageLocalizer.Instance[error.Message]);
        }
    }

    /// <summary>Découpe la liste locale, borne la page courante puis synchronise la grille paginée.</summary>
    private void Slice()
    {
        // Après un changement de filtre, la page
        // précédente peut ne plus exister : on revient alors à la première.
        if (CurrentPage > 1 && PageSkipCount >= _all.Count)
        {
            // If the skip count has reached the item count, the page no longer exists. For
            // example, a skip of 40 with only 25 chains returns to page 1.
            CurrentPage = 1;
        }

        List<LegalChainDto> page = _all.Skip(PageSkipCount).Take(PageSize).ToList();
        // A new collection is assigned instead of editing the old one, so the reactive setter
        // notifies the view.
        Chains = new ObservableCollection<LegalChainRow>(page.Select(dto => new LegalChainRow(dto)));
        UpdatePagingTotals(_all.Count, page.Count);
        this.RaisePropertyChanged(nameof(HasChains));
    }

    private void Raise() => this.RaisePropertyChanged(nameof(HasChains));

    #endregion

    #region Methods - Private - Lancements

    private async Task OpenNotariesAsync()
    {
        NotaryRegistryViewModel notaries = (NotaryRegistryViewModel)ApplicationServiceProvider.CreateInstance(typeof(NotaryRegistryViewModel));

        await SlidingContentService.Instance.OpenSlidingContentAsync<NotaryRegistryViewModel>(notaries, false, false, true);
        // Reloaded so that registry edits show up in the notary filter.
        Notaries     = await _legal.GetNotariesAsync(false);
    }

    private async Task OpenFgcmpiAsync()
    {
        FgcmpiRegistryViewModel registry = (FgcmpiRegistryViewModel)ApplicationServiceProvider.CreateInstance(typeof(FgcmpiRegistryViewModel));

        await SlidingContentService.Instance.OpenSlidingContentAsync<FgcmpiRegistryViewModel>(registry, false, false, true);
    }

    private async Task OpenMortgagesAsync()
    {
        MortgageRegistryViewModel registry = (MortgageRegistryViewModel)ApplicationServiceProvider.CreateInstance(typeof(MortgageRegistryViewModel));

        await SlidingContentService.Instance.OpenSlidingContentAsync<MortgageRegistryViewModel>(registry, false, false, true);
    }

    /// <summary>Ouvre la chaîne en volet coulissant ; rafraîchit la liste à la fermeture (un avancement peut avoir eu lieu).</summary>
    private async Task OpenAsync(LegalChainRow? row)
    {
        // A command call without a row does nothing.
        if (row is null)
        {
            return;
        }

        // The detail context carries only the chain id, so the detail view loads its own data.
        LegalChainDetailViewModel detail = (LegalChainDetailViewModel)ApplicationServiceProvider.CreateInstance(typeof(LegalChainDetailViewModel),
                    new LegalChainDetailContext(row.Dto.Id));

        await SlidingContentService.Instance.OpenSlidingContentAsync<LegalChainDetailViewModel>(detail, false, false, true);

        // Reloads because the chain's step or lateness may have changed in the detail panel.
        await LoadAsync();
    }

    #endregion
}
