/*
 * Runs the shell's global search. Each change to SearchText is throttled for 500 ms and then
 * handled one search at a time behind a semaphore. A search rebuilds the shell's page entries and
 * the providers' static entries, queries every ISearchProvider resolved from a fresh DI scope, and
 * merges the results into TotalSearchResults. Category chips are rebuilt from those results, and
 * FilteredSearchResults is derived from them through SelectedFilter. Clicking a result clears the
 * search and shows the busy overlay until its navigation settles. Each search's scope stays alive
 * until the next search replaces it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.ViewModels.Authorization;
using CytaVex.Apps.Models;
using CytaVex.Apps.Startup;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Abstractions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using CytaVex.Modularity;

namespace CytaVex.Apps.ViewModels.Home
{
    public class SearchViewModel : ViewModelBase
    {
        // Simultaneous searches must not stomp each other's result collections / filter bar;
        // take turns instead.
        private readonly SemaphoreSlim _handleSearchTextSemaphore = new(1, 1);
        private readonly ISearchNavigation _navigation;

        // Disposer du scope de la recherche PRÉCÉDENTE quand une nouvelle produit des résultats.
        private IServiceScope? _searchScope;

        public MasterPageViewModel MasterPageVm { get; }

        public SearchViewModel(MasterPageViewModel masterVm)
        {
            MasterPageVm = masterVm;
            // Providers' entries receive this adapter, not the master view model itself, when
            // ToSearchItem wires their navigation.
            _navigation = new SearchNavigation(masterVm);
            FilteredSearchResults = new ObservableCollection<SearchItemModel>();
            TotalSearchResults = new ObservableCollection<SearchItemModel>();
            IsThereSearchText = false;
            IsSearchHasValue = false;
            IsSearching = false;
            // Categories is still the empty initializer collection here, so only the flags and
            // SelectedFilter are reset.
            DefaultToAllFilter();

            SearchResultClickedCommand = ReactiveCommand.CreateFromTask<SearchItemModel>( async selectedSearchItemModel =>
            {
                // Setting SearchText to "" here also feeds the throttled pipeline, so about 500 ms
                // later AnalyzeSearchText runs its empty-text branch.
                ClearSearchStuff();

                // Keep the busy overlay up until the navigation ends or the sliding content opens,
                // whichever comes first.
                var navigating = selectedSearchItemModel.SearchItemAction.Invoke(selectedSearchItemModel);
                // WhenAnyValue emits the current value at once, so this completes immediately if
                // the sliding content is already open. If it never opens, this task never
                // completes, which is why it is only raced against navigating.
                var timeout = MasterPageVm.WhenAnyValue(master => master.IsSlidingContentOpen).Where(open => open).Take(1).ToTask();
                ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
                try
                {
                    // WhenAny does not rethrow a faulted navigating task; that fault is picked up
                    // by the continuation below instead.
                    await Task.WhenAny(navigating, timeout);
                }
                finally
                {
                    ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
                }

                // Not awaited, so a navigation that faults after the overlay has gone is still
                // logged.
                navigating.ContinueWith(faulted =>
                    AppLog.Warning(faulted.Exception, "Opening a global search result"),
                    TaskContinuationOptions.OnlyOnFaulted);
            });

            FilterByModuleCommand = ReactiveCommand.CreateFromTask<string>(async (selectedModule) =>
            {
                await FilterByModule(selectedModule);
            });
            _basicSearchItems = new ObservableCollection<SearchItemModel>();
            _otherSearchItems = new ObservableCollection<SearchItemModel>();

            // Runs unthrottled, so both flags flip on the first keystroke, before any search has
            // started.
            this.WhenAnyValue(x => x.SearchText).Subscribe(_ =>
            {
                IsThereSearchText = !string.IsNullOrEmpty(SearchText);
                IsSearching = !string.IsNullOrEmpty(SearchText);
            });

            // WhereNotNull drops the initial null SearchText. ObserveOn keeps the collection
            // updates on the UI thread. The lambda is async void, so HandleSearchText must catch
            // its own errors.
            this.WhenAnyValue(x => x.SearchText)
                .WhereNotNull()
                .Throttle(TimeSpan.FromMilliseconds(500))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(async _ => await HandleSearchText());

            // Fires only when FilteredSearchResults is reassigned, not when it is cleared. That is
            // why the clearing paths set IsSearchHasValue to false themselves.
            this.WhenAnyValue(x => x.FilteredSearchResults).Subscribe(
                _ => IsSearchHasValue = FilteredSearchResults.Count > 0);
        }

        #region Properties

        [Reactive] public bool IsThereSearchText { get; set; }
        [Reactive] public bool IsSearchHasValue { get; set; }
        [Reactive] public bool IsSearching { get; set; }
        [Reactive] public string SearchText { get; set; }
        [Reactive] public ObservableCollection<SearchItemModel> TotalSearchResults { get; set; }
        [Reactive] public ObservableCollection<SearchItemModel> FilteredSearchResults { get; set; }

        [Reactive] public ReactiveCommand<SearchItemModel, Unit> SearchResultClickedCommand { get; set; }

        [Reactive] public ReactiveCommand<string, Unit> FilterByModuleCommand { get; set; }

        // The shell's own navigable items plus every provider's static entries.
        // Filled in BuildBasicSearchItems.
        ObservableCollection<SearchItemModel> _basicSearchItems { get; set; }

        // The contributed entries. Filled from ALL ISearchProviders in GenerateOtherSearchItems.
        ObservableCollection<SearchItemModel> _otherSearchItems { get; set; }

        #region Search Filter Categories

        [Reactive] public ObservableCollection<SearchCategoryChip> Categories { get; set; } = new ObservableCollection<SearchCategoryChip>();
        [Reactive] public bool AllFilterSelected { get; set; }
        [Reactive] public bool IsShowingFromFilter { get; set; }
        [Reactive] public string? SelectedFilter { get; set; }

        #endregion

        #endregion

        #region Methods

        Task FilterByModule(string selectedModule)
        {
            // "All" and any key with no matching chip both become null, meaning every result is
            // shown. For example, "Docs" with no Docs chip shows everything.
            var chosen = selectedModule == "All" ? null : selectedModule;
            SelectedFilter = chosen is not null && Categories.Any(c => c.Key == chosen) ? chosen : null;
            AllFilterSelected = SelectedFilter is null;
            // With a null SelectedFilter, no chip with a non-null key is selected.
            foreach (var chip in Categories) chip.IsSelected = chip.Key == SelectedFilter;
            IsShowingFromFilter = !AllFilterSelected;
            SetFilteredSearch();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Pass false to reset the search state without moving focus away from the search box.
        /// </summary>
        public void ClearSearchStuff(bool doUnfocus = true)
        {
            if (doUnfocus) MasterPageVm.UnFocusSearchTextBox();
            SearchText = "";
            TotalSearchResults.Clear();
            FilteredSearchResults.Clear();
            IsSearchHasValue = false;
            RemoveFilterCounts();
            DefaultToAllFilter();
        }

        async Task HandleSearchText()
        {
            // A second throttled value waits here for the current search to finish. The argument
            // is ignored, so each run reads whatever SearchText is at that moment.
            await _handleSearchTextSemaphore.WaitAsync();
            try
            {
                await AnalyzeSearchText();
            }
            catch (Exception ex)
            {
                AppLog.Error(ex, "Recherche globale en échec");
                // Only the failure path resets IsSearching here; on success AnalyzeSearchText
                // clears it.
                IsSearching = false;
            }
            finally
            {
                _handleSearchTextSemaphore.Release();
            }
        }

        async Task AnalyzeSearchText()
        {
            IsSearching = true;
            if (!string.IsNullOrEmpty(SearchText))
            {
                await GenerateOtherSearchItems();
                // Only the basic items are text-filtered, by PagePrefix followed by PageName,
                // ignoring case. For example, prefix "" and name "Home Page" matches "home".
                // Provider results are appended as returned.
                TotalSearchResults = new ObservableCollection<SearchItemModel>(
                    _basicSearchItems.Where(x => (x.PagePrefix + x.PageName).Contains(SearchText, StringComparison.CurrentCultureIgnoreCase))
                        .Concat(_otherSearchItems));
                // Categories are rebuilt before filtering because RebuildCategories may reset
                // SelectedFilter to null, and SetFilteredSearch must see that.
                RebuildCategories();
                SetFilteredSearch();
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

        void DefaultToAllFilter()
        {
            AllFilterSelected = true;
            foreach (var chip in Categories) chip.IsSelected = false;
            IsShowingFromFilter = false;
            SelectedFilter = null;
        }

        /// <summary>
        /// Replaces the collection instead of clearing it, so bindings on Categories are notified
        /// through the property.
        /// </summary>
        void RemoveFilterCounts() => Categories = new ObservableCollection<SearchCategoryChip>();

        void RebuildCategories()
        {
            Categories = new ObservableCollection<SearchCategoryChip>(
                SearchCategoryChip.From(TotalSearchResults.Select(r => r.Category), SelectedFilter));
            // If the chosen category has no results in the new search, fall back to showing all
            // results.
            if (SelectedFilter is not null && Categories.All(c => c.Key != SelectedFilter)) DefaultToAllFilter();
        }

        void SetFilteredSearch()
        {
            // Matching uses exact category equality against the chip key.
            if (SelectedFilter is not null)
                FilteredSearchResults = new ObservableCollection<SearchItemModel>(
                    TotalSearchResults.Where(s => s.Category == SelectedFilter));
            else FilteredSearchResults = new ObservableCollection<SearchItemModel>(TotalSearchResults);
        }

        async Task NavigateToTheMainPage(SearchItemModel searchItemModel)
        {
            // An item without a PageViewModelType does nothing when clicked.
            if (searchItemModel.PageViewModelType is not null)
                await MasterPageVm.NavigateToPageAsync(searchItemModel.PageViewModelType);
        }

        void BuildBasicSearchItems(IReadOnlyList<ISearchProvider> providers)
        {
            // Rebuilt on every search so that static entries come from the providers of the
            // current scope.
            _basicSearchItems = new ObservableCollection<SearchItemModel>();

            // The shell's first search contribution: the home page, plus a page entry for each
            // module that contributed a menu item. Collapsing them into "Pages" is the shell's
            // decision, not a module's, and is what makes the category filter work.
            _basicSearchItems.Add(new SearchItemModel("Home Page", "Pages", NavigateToTheMainPage, "")
            {
                PageViewModelType = typeof(DashboardViewModel)
            });

            foreach (MenuContribution contribution in AppBootstrapper.Modules.MenuContributions)
            {
                // The login page is never offered as a search result.
                if (contribution.PageViewModelType == typeof(LoginPageViewModel)) continue;

                // The menu text is localized and suffixed with " Page". Every entry goes under the
                // "Pages" category.
                _basicSearchItems.Add(new SearchItemModel($"{LanguageLocalizer.Instance[contribution.Text]} Page", "Pages", NavigateToTheMainPage, "")
                {
                    PageViewModelType = contribution.PageViewModelType
                });
            }

            // ...then every provider's own index (static).
            foreach (ISearchProvider provider in providers)
                foreach (SearchEntry entry in provider.GetStaticEntries())
                    _basicSearchItems.Add(ToSearchItem(entry));
        }

        async Task GenerateOtherSearchItems()
        {
            // Captured once so that every provider gets the same term even if SearchText changes
            // during the awaits.
            var term = SearchText;

            var results = new List<SearchItemModel>();

            // A new scope per search. It is disposed here only on failure; otherwise it is kept in
            // _searchScope.
            var scope = ApplicationServiceProvider.CreateScope();
            try
            {
                var providers = scope.ServiceProvider.GetServices<ISearchProvider>().ToList();
                BuildBasicSearchItems(providers);

                // Every provider is asked, so one module can be down without emptying the others.
                foreach (ISearchProvider provider in providers)
                {
                    // A provider that throws is logged and skipped, so the search returns the
                    // other providers' results.
                    try
                    {
                        results.AddRange((await provider.SearchAsync(term)).Select(ToSearchItem));
                    }
                    catch (Exception ex)
                    {
                        AppLog.Warning(ex, "Recherche globale : {Provider} n'a pas répondu", provider.GetType().Name);
                    }
                }
            }
            catch
            {
                scope.Dispose();
                throw;
            }

            // Replaced only after every provider has answered, so the results are never half
            // filled.
            _otherSearchItems = new ObservableCollection<SearchItemModel>(results);

            // L'ancien scope est libéré seulement maintenant que ses instances ont produit de
            // nouveaux résultats : le disposer plus tôt laissait les derniers résultats mourir
            // pendant qu'on les utilisait. Il survit jusqu'à la recherche suivante.
            _searchScope?.Dispose();
            _searchScope = scope;
        }

        /// <summary>
        /// The click action ignores its argument and lets the entry navigate through the shared
        /// SearchNavigation adapter.
        /// </summary>
        SearchItemModel ToSearchItem(SearchEntry entry) =>
            new(entry.Text, entry.Category, _ => entry.NavigateAsync(_navigation), entry.Prefix);

        private sealed class SearchNavigation : ISearchNavigation
        {
            private readonly MasterPageViewModel _masterVm;

            public SearchNavigation(MasterPageViewModel masterVm) => _masterVm = masterVm;

            /// <summary>
            /// Hands the master view model to providers as an untyped object.
            /// </summary>
            public object Host => _masterVm;

            public Task NavigateToPageAsync(Type pageViewModelType) => _masterVm.NavigateToPageAsync(pageViewModelType);
        }

        #endregion
    }
}
