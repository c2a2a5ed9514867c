using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Chantier;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>
/// Consultation list of every construction site with its progress; standalone sites can be
/// created here and linked to a project or a listing.
/// </summary>
public class ConstructionSitesViewModel : LazyLoadedViewModelBase, IRoutableViewModel
{
    private readonly IConstructionAppService _construction;
    /// <summary>
    /// Full, unfiltered result of the last load. ApplyFilter rebuilds Sites from it, and
    /// LateSummaryText counts over it, so the summary ignores the search and the filter.
    /// </summary>
    private List<ConstructionProgressDto> _all = [];

    public ConstructionSitesViewModel(IConstructionAppService construction, IScreen? screen = null)
    {
        _construction = construction;
        HostScreen = screen;
        Filter = Filters[0];
        RefreshCommand = ReactiveCommand.CreateFromTask(InitializeAsync);
        NewCommand = ReactiveCommand.CreateFromTask(NewAsync);
        LinkCommand = ReactiveCommand.CreateFromTask<ConstructionSiteRow>(LinkAsync);
        // WhenAnyValue emits the current values as soon as it is subscribed. Skip(1) drops that
        // first emission, so filtering only runs on real edits; the load calls ApplyFilter itself.
        this.WhenAnyValue(vm => vm.Search, vm => vm.Filter)
            .Skip(1)
            .Subscribe(_ => ApplyFilter());
        BeginLoading();
    }

    public IScreen? HostScreen { get; }
    public string? UrlPathSegment => Guid.NewGuid().ToString().Substring(0, 5);

    /// <summary>Status filter keys, localized by the view: all, late, standalone.</summary>
    public List<string> Filters { get; } = ["All", "Late", "ConstructionSiteStandalone"];

    [Reactive] public string Filter { get; set; }
    [Reactive] public string Search { get; set; } = string.Empty;
    [Reactive] public ObservableCollection<ConstructionSiteRow> Sites { get; set; } = new();
    [Reactive] public ConstructionSiteRow? SelectedSite { get; set; }
    [Reactive] public string? ErrorMessage { get; set; }
    public bool HasSites => Sites.Count > 0;

    /// <summary>
    /// Counts sites with at least one late phase across all loaded sites, then picks the singular
    /// or plural key for that count.
    /// </summary>
    public string LateSummaryText =>
        Plural.Sentence(_all.Count(site => site.LatePhaseCount > 0), "SitesLateOne", "SitesLateMany");

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> NewCommand { get; }
    public ReactiveCommand<ConstructionSiteRow, Unit> LinkCommand { get; }

    /// <summary>
    /// Also used to reload after a dialog saves. Loaded(true) sits in finally, so it runs whether
    /// the fetch succeeds or throws.
    /// </summary>
    protected override async Task OnLoadAsync()
    {
        try
        {
            ErrorMessage = string.Empty;
            ClearLoadError();
            _all = await _construction.GetAllProgressAsync();
            ApplyFilter();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement des chantiers");
            // The exception message is used as a localization key for the displayed error.
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
        finally
        {
            Loaded(true);
        }
    }

    private void ApplyFilter()
    {
        // Search can be set to null through binding, so null is treated the same as an empty
        // search.
        var text = Search?.Trim() ?? string.Empty;
        // Example: a search of "pont" with the filter "Late" keeps only late rows whose name
        // contains "Pont" in any case, sorted by name. An unknown filter key keeps every row.
        var rows = _all.Select(dto => new ConstructionSiteRow(dto))
            .Where(row => text.Length == 0 || row.SiteName.Contains(text, StringComparison.CurrentCultureIgnoreCase))
            .Where(row => Filter switch
            {
                "Late" => row.IsLate,
                "ConstructionSiteStandalone" => row.IsStandalone,
                _ => true
            })
            .OrderBy(row => row.SiteName);
        // The whole collection is replaced rather than changed in place. HasSites and
        // LateSummaryText are computed properties, so their change notifications are raised by
        // hand.
        Sites = new ObservableCollection<ConstructionSiteRow>(rows);
        this.RaisePropertyChanged(nameof(HasSites));
        this.RaisePropertyChanged(nameof(LateSummaryText));
    }

    private async Task NewAsync()
    {
        var viewModel = (AddEditConstructionSiteViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(AddEditConstructionSiteViewModel));
        // A null result means the panel closed without saving. In that case nothing is reloaded.
        if (await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditConstructionSiteViewModel>(viewModel,
                false, false, true, true) is null) return;
        await OnLoadAsync();
    }

    private async Task LinkAsync(ConstructionSiteRow? row)
    {
        // Only standalone rows that have a carrier can be linked. For any other row the command
        // does nothing. The carrier id and the site name are passed to the link dialog.
        if (row is not { IsStandalone: true } || row.Dto.Carrier is not { } carrier) return;
        var viewModel = (LinkSiteViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(LinkSiteViewModel), new LinkSiteContext(carrier.Id, row.SiteName));
        if (await SlidingContentService.Instance.OpenSlidingContentAsync<LinkSiteViewModel>(viewModel,
                false, false, true, true) is null) return;
        await OnLoadAsync();
    }
}
