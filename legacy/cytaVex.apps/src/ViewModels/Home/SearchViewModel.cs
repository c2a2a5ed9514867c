/*
 * Runs a global search box: a flat pool of searchable entries is built from fixed page and tab
 * names plus projects, clients and suppliers pushed in by callers, and typed text is matched
 * against each entry. Text changes are throttled by 500 ms, matched, capped at 15 results, counted
 * per module and narrowed by the selected module filter. Each entry carries its own navigation
 * delegate, so clicking a result runs one of the Navigate methods, which clears the search state
 * first and then routes through the master page router or a sliding panel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using cytaVex.apps.Module.Clients.ViewModels;
using cytaVex.apps.Module.Suppliers.ViewModels;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.apps.Models;
using cytaVex.Modules.Cashier.ViewModels;
using cytaVex.Modules.Clients.ViewModels;
using cytaVex.Modules.Projects.ViewModels;
using cytaVex.Modules.Projects.ViewModels.Project;
using cytaVex.Modules.Projects.ViewModels.ProjectsList;
using cytaVex.Modules.Settings.ViewModels;
using cytaVex.Core.Sessions;
using cytaVex.Clients;
using cytaVex.Clients.Dtos;
using cytaVex.Projects;
using cytaVex.Projects.Dtos;
using ReactiveUI.Fody.Helpers;
using cytaVex.Suppliers;
using cytaVex.apps.MVVM.ViewModels;
using ReactiveUI;
using cytaVex.apps.MVVM.Services.Printing;

namespace cytaVex.apps.ViewModels.Home;

public class SearchViewModel : ViewModelBase
{
    #region Services

    private readonly IClientAppService _clientAppServices;
    /// <summary>
    /// One slot, so HandleSearchText runs from the throttled subscription and from the Add methods
    /// take turns instead of overlapping.
    /// </summary>
    private readonly SemaphoreSlim _handleSearchTextSemaphore = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Paired by index with _mainPagesVmType in InitialProcessingOfSearchItems, so both lists must
    /// keep the same length and order; for example "Clients" at index 2 pairs with
    /// ClientListViewModel.
    /// </summary>
    private readonly List<string> _mainPages = ["Home", "Projects", "Clients", "Cashiers", "Suppliers", "Settings"];
    private readonly List<Type> _mainPagesVmType =
    [
        typeof(DashboardViewModel),
        typeof(ProjectListViewModel),
        typeof(ClientListViewModel),
        typeof(CashierViewModel),
        typeof(SupplierListViewModel),
        typeof(SettingsViewModel),
    ];
    private readonly IProjectAppService _projectAppServices;
    /// <summary>
    /// Each name's position is passed as the tab index through IndexOf, so "Running Projects" opens
    /// tab 0; reordering this list changes which tab opens.
    /// </summary>
    private readonly List<string> _projectsTabs = ["Running Projects", "Draft Projects"];
    /// <summary>
    /// Same index rule as _projectsTabs: "Company Settings" opens tab 0 and "Logs" opens tab 6.
    /// </summary>
    private readonly List<string> _settingsTabs = ["Company Settings", "Users", "Documents",
        "Application", "User settings", "Settings", "Logs"];
    private readonly ISupplierAppService _supplierAppServices;
    private readonly IPrintService _printService;

    #endregion

    #region propeties

    public MasterPageViewModel MasterPageVm { get; }
    [Reactive] public bool IsThereSearchText { get; set; }
    [Reactive] public bool IsSearchHasValue { get; set; }
    [Reactive] public bool IsSearching { get; set; }
    [Reactive] public string? SearchText { get; set; }
    [Reactive] public ObservableCollection<SearchItemModel> TotalSearchResults { get; set; }
    [Reactive] public ObservableCollection<SearchItemModel> FilteredSearchResults { get; set; }
    [Reactive] public ReactiveCommand<SearchItemModel, Unit> SearchResultClickedCommand { get; set; }
    [Reactive] public ReactiveCommand<string, Unit> FilterByModuleCommand { get; set; }
    /// <summary>
    /// The full pool searched on every change; TotalSearchResults holds the capped matches and
    /// FilteredSearchResults the subset narrowed by SelectedFilter.
    /// </summary>
    [Reactive] public ObservableCollection<SearchItemModel> TotalSearchItems { get; set; }

    #region filters prop

    /// <summary>
    /// Each count is shown as "(n)" while text is present, and is reset to an empty string when the
    /// search is cleared.
    /// </summary>
    [Reactive] public string? ProjectsFilterCount { get; set; }
    [Reactive] public string? ClientsFilterCount { get; set; }
    [Reactive] public string? SuppliersFilterCount { get; set; }
    [Reactive] public string? SettingsFilterCount { get; set; }
    [Reactive] public bool AllFilterSelected { get; set; }
    [Reactive] public bool ProjectsFilterSelected { get; set; }
    [Reactive] public bool ClientsFilterSelected { get; set; }
    [Reactive] public bool SuppliersFilterSelected { get; set; }
    [Reactive] public bool SettingsFilterSelected { get; set; }
    [Reactive] public bool IsShowingFromFilter { get; set; }
    /// <summary>
    /// Compared against each result's PageViewModelType; null means every result is shown.
    /// </summary>
    [Reactive] public Type? SelectedFilter { get; set; }

    #endregion

    #endregion

    #region constructor

    public SearchViewModel(MasterPageViewModel masterVm, IClientAppService clientAppServices,
        IProjectAppService projectAppServices, ISupplierAppService supplierAppServices, IPrintService printService)
    {
        MasterPageVm = masterVm;
        _clientAppServices = clientAppServices;
        _projectAppServices = projectAppServices;
        _supplierAppServices = supplierAppServices;
        _printService = printService;
        FilteredSearchResults = [];
        TotalSearchResults = [];
        IsThereSearchText = false;
        IsSearchHasValue = false;
        IsSearching = false;
        DefaultToAllFilter();
        
        // The item is handed to its own SearchItemAction, which is the Navigate method bound when
        // the entry was created.
        SearchResultClickedCommand = SearchResultClickedCommand = ReactiveCommand.CreateFromTask<SearchItemModel>(
            async selectedSearchItemModel => { await selectedSearchItemModel.SearchItemAction(selectedSearchItemModel); });
        FilterByModuleCommand = ReactiveCommand.CreateFromTask<string>(
            async selectedModule => { await FilterByModule(selectedModule); });
        TotalSearchItems = [];
        // Fixed page and tab entries go into the pool before the subscriptions start, so the first
        // search already sees them.
        InitialProcessingOfSearchItems();
        // Runs on every change without throttling, so the searching state shows at once; the
        // throttled pipeline sets IsSearching back to false once matching finishes.
        this.WhenAnyValue(x => x.SearchText).Subscribe(_ =>
        {
            IsThereSearchText = !string.IsNullOrEmpty(SearchText);
            IsSearching = !string.IsNullOrEmpty(SearchText);
        });
        // WhereNotNull drops null but lets an empty string through, so clearing the text still
        // reaches the clearing branch of AnalyzeSearchText. Throttle emits only the last value
        // after 500 ms of quiet, and ObserveOn moves the work to the UI thread because bound
        // collections are replaced there.
        this.WhenAnyValue(x => x.SearchText).WhereNotNull()
            .Throttle(TimeSpan.FromMilliseconds(500)).ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => { HandleSearchText(); });

        // Fires only when the collection instance is replaced, as SetFilteredSearch does; Clear()
        // does not fire it, which is why the clearing paths set IsSearchHasValue themselves.
        this.WhenAnyValue(x => x.FilteredSearchResults).Subscribe(_ => { IsSearchHasValue = FilteredSearchResults.Count>0; });
    }

    #endregion

    private async Task FilterByModule(string selectedModule)
    {
        AllFilterSelected = false;
        ProjectsFilterSelected = false;
        ClientsFilterSelected = false;
        SuppliersFilterSelected = false;
        SettingsFilterSelected = false;

        // Any string other than these four, such as "All", falls to the default branch and shows
        // every result.
        switch (selectedModule)
        {
            case "Projects":
                ProjectsFilterSelected = true;
                SelectedFilter = typeof(ProjectViewModel);
                break;
            case "Clients":
                ClientsFilterSelected = true;
                SelectedFilter = typeof(ClientOverviewViewModel);
                break;
            case "Suppliers":
                SuppliersFilterSelected = true;
                SelectedFilter = typeof(SupplierOverviewViewModel);
                break;
            case "Settings":
                SettingsFilterSelected = true;
                SelectedFilter = typeof(SettingsViewModel);
                break;
            default:
                AllFilterSelected = true;
                SelectedFilter = null;
                break;
        }

        IsShowingFromFilter = !AllFilterSelected;
        // Re-narrows the current matches without running the text match again.
        SetFilteredSearch();
    }

    /// <summary>
    /// Setting SearchText to empty also feeds the throttled pipeline, which reaches the empty-text
    /// branch about 500 ms later and clears the same state a second time.
    /// </summary>
    public void ClearSearchStuff(bool doUnfocus = true)
    {
        if (doUnfocus)
            MasterPageVm.UnFocusSearchTextBox();
        SearchText = "";
        TotalSearchResults.Clear();
        FilteredSearchResults.Clear();
        IsSearchHasValue = false;
        RemoveFilterCounts();
        DefaultToAllFilter();
    }

    private async void HandleSearchText()
    {
        await _handleSearchTextSemaphore.WaitAsync();
        AnalyzeSearchText();
        _handleSearchTextSemaphore.Release();
    }

    private async void AnalyzeSearchText()
    {
        IsSearching = true;
        if (!string.IsNullOrEmpty(SearchText))
        {
            // Matches on the prefix and name joined with no separator, so text spanning the join
            // also matches. Take(15) caps the results before any module filter, in pool order:
            // main pages, then tabs, then entries in the order they were added.
            TotalSearchResults = new ObservableCollection<SearchItemModel>(TotalSearchItems.Where(x =>
                    (x.PagePrefix + x.PageName).Contains(SearchText, StringComparison.CurrentCultureIgnoreCase))
                .Take(15));
            SetFilteredSearch();
            // Counts come from the capped 15 results, so 20 matching projects still show at most
            // "(15)". The Settings count includes both the "Settings Page" entry and the settings
            // tabs, since all of them use SettingsViewModel, while project tabs use
            // ProjectListViewModel and are not counted under Projects.
            ProjectsFilterCount = $"({TotalSearchResults.Count(s => s.PageViewModelType == typeof(ProjectViewModel))})";
            ClientsFilterCount =
                $"({TotalSearchResults.Count(s => s.PageViewModelType == typeof(ClientOverviewViewModel))})";
            SuppliersFilterCount =
                $"({TotalSearchResults.Count(s => s.PageViewModelType == typeof(SupplierOverviewViewModel))})";
            SettingsFilterCount =
                $"({TotalSearchResults.Count(s => s.PageViewModelType == typeof(SettingsViewModel))})";
        }
        else
        {
            TotalSearchResults.Clear();
            FilteredSearchResults.Clear();
            IsSearchHasValue = false;
            RemoveFilterCounts();
        }

        IsSearching = false;
    }

    private void DefaultToAllFilter()
    {
        AllFilterSelected = true;
        ProjectsFilterSelected = false;
        ClientsFilterSelected = false;
        SuppliersFilterSelected = false;
        SettingsFilterSelected = false;
        IsShowingFromFilter = false;
        SelectedFilter = null;
    }

    private void RemoveFilterCounts()
    {
        ProjectsFilterCount = "";
        ClientsFilterCount = "";
        SuppliersFilterCount = "";
        SettingsFilterCount = "";
    }

    private async void SetFilteredSearch()
    {
        // Exact type equality, so a result is shown only when its PageViewModelType is the
        // selected type itself.
        if (SelectedFilter is not null)
            FilteredSearchResults = new ObservableCollection<SearchItemModel>(
                TotalSearchResults.Where(s => s.PageViewModelType == SelectedFilter!));
        else
            FilteredSearchResults = new ObservableCollection<SearchItemModel>(TotalSearchResults);
    }

    private async Task NavigateToTheMainPage(SearchItemModel searchItemModel)
    {
        // Search state is cleared before navigating, and the busy flag is raised only for the
        // duration of the page change.
        ClearSearchStuff();
        ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
        await MasterPageVm.ChangePageFromSearch(searchItemModel);
        ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
    }

    private async Task NavigateToProjectsTabs(SearchItemModel searchItemModel)
    {
        ClearSearchStuff();
        // Only an entry of the matching type navigates; any other entry just clears the search.
        if (searchItemModel.PageViewModelType == typeof(ProjectListViewModel))
        {
            ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
            await MasterPageVm.Router.NavigateToRoutableViewModel(new ProjectListViewModel(
                _projectAppServices, _clientAppServices, _supplierAppServices, _printService,
                MasterPageVm, _projectsTabs.IndexOf(searchItemModel.PageName)));
            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
        }
    }

    private async Task NavigateToSettingsTabs(SearchItemModel searchItemModel)
    {
        ClearSearchStuff();
        if (searchItemModel.PageViewModelType == typeof(SettingsViewModel))
        {
            ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
            await MasterPageVm.Router.NavigateToRoutableViewModel(new SettingsViewModel(
                MasterPageVm, _settingsTabs.IndexOf(searchItemModel.PageName)));
            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
        }
    }

    private async Task NavigateToSelectedProjectView(SearchItemModel searchItemModel)
    {
        ClearSearchStuff();
        if (searchItemModel.PageViewModelType == typeof(ProjectViewModel))
        {
            ServiceNotifications.Instance.RaiseIsBusyWithTask(true);

            // Project is expected to be set, as it is on every entry created by
            // AddProjectsToSearchItems.
            await MasterPageVm.Router.NavigateToRoutableViewModel(new ProjectViewModel(_printService, searchItemModel.Project!, MasterPageVm,
                _projectAppServices));
            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
        }
    }

    private async Task NavigateToSelectedClientView(SearchItemModel searchItemModel)
    {
        ClearSearchStuff();
        if (searchItemModel.PageViewModelType == typeof(ClientOverviewViewModel))
        {
            // Clients open in a sliding panel rather than through the router, and no busy flag is
            // raised here.
            await SlidingContentService.Instance.OpenSlidingContentAsync<ClientOverviewViewModel>(
                new ClientOverviewViewModel(searchItemModel.Client!, _printService,null ), true,true);
        }
    }

    private async Task NavigateToSelectedSupplierView(SearchItemModel searchItemModel)
    {
        ClearSearchStuff();
        if (searchItemModel.PageViewModelType == typeof(SupplierOverviewViewModel))
        {
            ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
            await MasterPageVm.Router.NavigateToRoutableViewModel(new SupplierOverviewViewModel(
                searchItemModel.Supplier!, MasterPageVm));
            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
        }
    }

    private async void InitialProcessingOfSearchItems()
    {
        // Main entries are labelled with a " Page" suffix, for example "Clients Page", so typing
        // "page" lists every main page.
        for (var i = 0; i < _mainPages.Count; i++)
            TotalSearchItems.Add(new SearchItemModel($"{_mainPages[i]} Page", _mainPagesVmType[i],
                NavigateToTheMainPage));

        foreach (var projectsTab in _projectsTabs)
            TotalSearchItems.Add(new SearchItemModel($"{projectsTab}", typeof(ProjectListViewModel),
                NavigateToProjectsTabs, "Projects"));
        foreach (var settingsTab in _settingsTabs)
            TotalSearchItems.Add(new SearchItemModel($"{settingsTab}", typeof(SettingsViewModel),
                NavigateToSettingsTabs, "Settings"));
    }


    /// <summary>
    /// Entries are appended, not merged, so passing the same project twice adds two entries; if
    /// text is already typed, the search is re-run so the new entries show up without another
    /// keystroke.
    /// </summary>
    public void AddProjectsToSearchItems(List<GetProjectDto> projects)
    {
        foreach (var project in projects)
            TotalSearchItems.Add(new SearchItemModel(project.Name, typeof(ProjectViewModel),
                NavigateToSelectedProjectView, "Project") { Project = project });
        if (!string.IsNullOrEmpty(SearchText)) HandleSearchText();
    }

    /// <summary>
    /// Same append-and-re-run rule as AddProjectsToSearchItems, labelling each entry with the
    /// client's FullName.
    /// </summary>
    public void AddClientsToSearchItems(List<GetClientDto> clients)
    {
        foreach (var client in clients)
            TotalSearchItems.Add(new SearchItemModel(client.FullName, typeof(ClientOverviewViewModel),
                NavigateToSelectedClientView, "Client") { Client = client });
        if (!string.IsNullOrEmpty(SearchText)) HandleSearchText();
    }

    /// <summary>
    /// Same append-and-re-run rule, labelling each entry with the supplier's CompanyName.
    /// </summary>
    public void AddSuppliersToSearchItems(List<Supplier> suppliers)
    {
        foreach (var supplier in suppliers)
            TotalSearchItems.Add(new SearchItemModel(supplier.CompanyName, typeof(SupplierOverviewViewModel),
                NavigateToSelectedSupplierView, "Supplier") { Supplier = supplier });
        if (!string.IsNullOrEmpty(SearchText)) HandleSearchText();
    }
}
