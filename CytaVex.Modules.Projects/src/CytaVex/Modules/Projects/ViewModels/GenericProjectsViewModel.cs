/*
 * Lists generic projects in a paged grid with a search box and an include-closed switch, and opens
 * the add/edit panel for a new project or a chosen row. LoadAsync fetches the whole filtered list
 * into _all, and Slice cuts the current page out of it as GenericProjectRow wrappers. Page changes
 * from the base class only re-slice. Filter changes, the refresh command and a confirmed edit
 * fetch again. GenericProjectRow turns each project into display text and resource keys for the
 * status chip.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.GenericProjects;
namespace CytaVex.Modules.Projects.ViewModels
{
    /// <summary>
    /// Atomic row for the generic project data grid.
    /// </summary>
    public sealed class GenericProjectRow
    {
        public GenericProjectRow(GenericProjectDto dto) => Dto = dto;

        public GenericProjectDto Dto { get; }

        public string Name => Dto.Name;
        public bool HasAddress => !string.IsNullOrWhiteSpace(Dto.Address);
        public string Address => Dto.Address ?? string.Empty;
        public bool HasClient => !string.IsNullOrWhiteSpace(Dto.ClientName);
        public string ClientName => Dto.ClientName ?? string.Empty;

        /// <summary>
        /// The key is built from the enum member name, so Waiting looks up
        /// GenericProjectStatus_Waiting.
        /// </summary>
        public string StatusLabel => LanguageLocalizer.Instance["GenericProjectStatus_" + Dto.Status];
        /// <summary>
        /// Waiting, Completed and Closed each have their own brush, and every other status falls
        /// through to the gold one.
        /// </summary>
        public string StatusBrushKey => Dto.Status switch
        {
            GenericProjectStatus.Waiting => "BlueBrush",
            GenericProjectStatus.Completed => "GreenBrush",
            GenericProjectStatus.Closed => "GrayBrush",
            _ => "GoldBrush",
        };
        public string StatusBgKey => ChipPalette.Soft(StatusBrushKey);
        public string StatusFgKey => ChipPalette.Strong(StatusBrushKey);

        /// <summary>
        /// A missing date prints as an ellipsis, so a project with only an end date reads as the
        /// ellipsis, the arrow, then that date in day/month/year.
        /// </summary>
        public string DatesText => $"{Dto.StartDate?.ToString("dd/MM/yyyy") ?? "…"} → {Dto.EndDate?.ToString("dd/MM/yyyy") ?? "…"}";
    }

    /// <summary>
    /// ViewModel for the generic projects management screen.
    /// </summary>
    public class GenericProjectsViewModel : PagedListViewModelBase, IRoutableViewModel
    {
        private readonly IGenericProjectAppService _projects;

        protected override IReadOnlyCollection<string> WatchedEntities => ["GenericProject"];

        public GenericProjectsViewModel(IGenericProjectAppService projects, IScreen? screen = null)
        {
            _projects = projects;
            HostScreen = screen;

            RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
            NewCommand = ReactiveCommand.CreateFromTask(() => EditAsync(null));
            EditCommand = ReactiveCommand.CreateFromTask<GenericProjectRow>(row => EditAsync(row?.Dto));

            // WhenAnyValue also emits the current values on subscription, so this path runs once
            // after construction as well. Throttle waits for 150 ms without changes, so typing a
            // whole word triggers a single load.
            this.WhenAnyValue(x => x.Search, x => x.IncludeClosed)
                .Throttle(TimeSpan.FromMilliseconds(150))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(filters =>
                {
                    // A new filter can shrink the result, so paging restarts at the first page.
                    CurrentPage = 1;
                    LoadAsync();
                });

            CurrentPage = 1;
            BeginLoading();
        }

        public IScreen HostScreen { get; }
        /// <summary>
        /// Each read returns five new random characters taken from a GUID.
        /// </summary>
        public string UrlPathSegment => Guid.NewGuid().ToString()[..5];

        [Reactive] public string Search { get; set; } = string.Empty;
        [Reactive] public bool IncludeClosed { get; set; }
        [Reactive] public ObservableCollection<GenericProjectRow> Projects { get; set; } = [];

        [Reactive] public string ErrorMessage { get; set; } = string.Empty;

        public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);
        public bool HasProjects => Projects.Count > 0;

        public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
        public ReactiveCommand<Unit, Unit> NewCommand { get; }
        public ReactiveCommand<GenericProjectRow, Unit> EditCommand { get; }

        private List<GenericProjectDto> _all = [];

        protected override Task OnLoadAsync() => LoadAsync();
        protected override Task LoadPageAsync()
        {
            Slice();
            return Task.CompletedTask;
        }

        private async Task LoadAsync()
        {
            ClearLoadError();
            try
            {
                ErrorMessage = string.Empty;
                // The full filtered set is loaded at once, and paging happens locally in Slice.
                _all = await _projects.GetAllAsync(IncludeClosed, Search);
                Slice();
                RaiseComputedProperties();
            }
            catch (Exception ex)
            {
                AppLog.Error(ex, "Chargement des projets");
                ErrorMessage = LanguageLocalizer.Instance[ex.Message];
                RaiseComputedProperties();
                DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
            }
        }

        private void Slice()
        {
            // Guards against a page past the end. For example, with 25 projects and a skip of 30
            // on page 4, the page falls back to 1 before slicing.
            if (CurrentPage > 1 && PageSkipCount >= _all.Count) CurrentPage = 1;

            var pageItems = _all.Skip(PageSkipCount).Take(PageSize).ToList();
            // A fresh collection replaces the old one, so the Reactive setter notifies the grid.
            // HasProjects is computed and needs its own notification below.
            Projects = new ObservableCollection<GenericProjectRow>(
                pageItems.Select(dto => new GenericProjectRow(dto)));

            UpdatePagingTotals(_all.Count, pageItems.Count);
            this.RaisePropertyChanged(nameof(HasProjects));
        }

        private void RaiseComputedProperties()
        {
            this.RaisePropertyChanged(nameof(HasError));
            this.RaisePropertyChanged(nameof(HasProjects));
        }

        private async Task EditAsync(GenericProjectDto? edit)
        {
            // A null edit builds a context without a project, which puts the panel in create mode.
            var vm = (AddEditGenericProjectViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditGenericProjectViewModel), new object[] { new GenericProjectEditorContext(edit) });
            var result = await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditGenericProjectViewModel>(vm);
            // The list is fetched again only when the panel returns a non-null result.
            if (result == null) return;

            await LoadAsync();
        }
    }

}
