/*
 * Lists the price lists of the chosen project as cards and runs the edit and archive flows.
 * Loading fills the project list and selects the first project by name, and each later change of
 * SelectedProject calls ReloadAsync, which rebuilds Cards from the price-list service. A saved
 * editor and a confirmed archive both end in ReloadAsync, so the card list is rebuilt rather than
 * patched. A one-slot semaphore lets at most one editor be open at a time.
 */
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Clients.Dtos;
using CytaVex.Projects;
using CytaVex.Sales;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Avalonia.Controls.ApplicationLifetimes;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Sales.ViewModels;

public class PriceListsViewModel : LazyLoadedViewModelBase, IRoutableViewModel
{
    private readonly IPriceListAppService _priceLists;
    private readonly IProjectAppService _projects;
    /// <summary>
    /// Starts with one free slot; OpenEditorAsync takes it without waiting, so while an editor is
    /// open any further edit or new-phase request returns at once instead of queuing.
    /// </summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);

    public PriceListsViewModel(
        IPriceListAppService priceLists,
        IProjectAppService projects,
        IScreen? screen = null)
    {
        _priceLists = priceLists;
        _projects = projects;
        HostScreen = screen;

        RefreshCommand = ReactiveCommand.CreateFromTask(ReloadAsync);
        // Wrapped in a lambda so the card parameter keeps its null default, which means a new
        // price list for the selected project.
        PhaseNewCommand = ReactiveCommand.CreateFromTask(() => OpenEditorAsync());
        EditCommand = ReactiveCommand.CreateFromTask<PriceListCard>(OpenEditorAsync);
        ArchiveCommand = ReactiveCommand.CreateFromTask<PriceListCard>(ArchiveAsync);
        // Skip(1) drops the value WhenAnyValue emits on subscription, so only real changes reload,
        // including the first selection made in OnLoadAsync; ReloadAsync catches its own
        // exceptions.
        this.WhenAnyValue(x => x.SelectedProject)
          .Skip(1)
          .ObserveOn(RxApp.MainThreadScheduler)
          .Subscribe(project => ReloadAsync());
        BeginLoading();
    }

    public IScreen? HostScreen { get; }

    /// <summary>
    /// A new random five-character segment is produced on every read.
    /// </summary>
    public string UrlPathSegment => Guid.NewGuid().ToString().Substring(0, 5);

    [Reactive] public List<SelectItemDto> Projects { get; set; } = new();

    [Reactive] public SelectItemDto? SelectedProject { get; set; }

    [Reactive] public ObservableCollection<PriceListCard> Cards { get; set; } = new();

    [Reactive] public bool HasCards { get; set; }

    /// <summary>
    /// Computed rather than reactive, so ReloadAsync raises its change notice by hand in its
    /// finally block.
    /// </summary>
    public bool CanAddPhase => SelectedProject is not null;

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    public ReactiveCommand<Unit, Unit> PhaseNewCommand { get; }

    public ReactiveCommand<PriceListCard, Unit> EditCommand { get; }

    public ReactiveCommand<PriceListCard, Unit> ArchiveCommand { get; }

    // ---------------------------------------------------------------- load

    protected override async Task OnLoadAsync()
    {
        var projects = await _projects.GetShortProjectListAsync();
        Projects = projects
            .OrderBy(p => p.Name)
            .ToList();
        // Setting the first project by name fires the SelectedProject subscription, which loads
        // that project's cards.
        SelectedProject = Projects.FirstOrDefault();
    }

    private async Task ReloadAsync()
    {
        ClearLoadError();
        try
        {
            Loaded(false);
            // With no project the cards are cleared and the service is not called.
            if (SelectedProject is null)
            {
                Cards = new ObservableCollection<PriceListCard>();
                HasCards = false;
                return;
            }

            var dtos = await _priceLists.GetForProjectAsync(SelectedProject.Id);
            // A new collection is assigned rather than filled in place, so the view gets a single
            // property change for the whole list.
            Cards = new ObservableCollection<PriceListCard>(dtos.Select(dto => new PriceListCard(dto)));
            HasCards = Cards.Count > 0;
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement des barèmes du projet");
            DisplayError(ex.Message);
            // The exception message doubles as the localization key for the load-error text.
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
        finally
        {
            // Runs after success, failure and the early return alike, so the busy state is cleared
            // on every path.
            this.RaisePropertyChanged(nameof(CanAddPhase));
            Loaded(true);
        }
    }

    // ---------------------------------------------------------------- edit / archive

    private async Task OpenEditorAsync(PriceListCard? card = null)
    {
        // An existing card supplies its own project id; a new price list falls back to the
        // selected project, and with neither there is nothing to open.
        var projectId = card?.Dto.ProjectId ?? SelectedProject?.Id;
        if (projectId is null)
        {
            return;
        }

        // A zero timeout makes this return false at once when another editor already holds the
        // lock.
        if (!await _navigationLock.WaitAsync(0))
        {
            return;
        }
        try
        {
            var context = new PriceListEditorContext(projectId.Value, card?.Dto);
            var editVm = (AddEditPriceListViewModel)ApplicationServiceProvider.CreateInstance(
                typeof(AddEditPriceListViewModel),
                context);
            var result = await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditPriceListViewModel>(
                editVm,
                false,
                false,
                true,
                true);

            // Only a non-null result from the sliding panel triggers a reload; otherwise the cards
            // stay as they were.
            if (result is not null)
            {
                await ReloadAsync();
            }
        }
        finally
        {
            // Released in finally so an editor that throws does not leave the lock taken and block
            // every later open.
            _navigationLock.Release();
        }
    }

    private async Task ArchiveAsync(PriceListCard card)
    {
        // Cards already archived are ignored.
        if (card is null || !card.CanArchive)
        {
            return;
        }
        // The dialog needs the desktop main window as its owner; under any other lifetime the
        // request is dropped.
        var lifetime = Avalonia.Application.Current?.ApplicationLifetime
            as IClassicDesktopStyleApplicationLifetime;
        if (lifetime is null)
        {
            return;
        }

        var window = new ConfirmationWindow();
        // The archive call and reload run only inside the confirm callback, and failures there are
        // shown to the user instead of escaping the dialog.
        window.DataContext = new ConfirmationViewModel(
            async () =>
            {
                try
                {
                    await _priceLists.ArchiveAsync(card.Dto.Id);
                    await ReloadAsync();
                }
                catch (Exception ex)
                {
                    DisplayError(ex.Message);
                }
            },
            LanguageLocalizer.Instance["PriceListArchiveConfirm"],
            actionType: ConfirmationNature.Delete,
            confirmText: LanguageLocalizer.Instance["Archive"]);
        // Modal; the method completes only when the dialog closes.
        await window.ShowDialog(lifetime.MainWindow);
    }
}
