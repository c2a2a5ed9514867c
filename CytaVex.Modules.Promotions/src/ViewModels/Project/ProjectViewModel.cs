/*
 * The routable page of a single project. The constructor keeps the DTO it was opened with, creates
 * one view model per tab and wires the back, edit and delete commands. Each load reads the project
 * again through a per-call service and raises the notifications for the computed header
 * properties. It then recreates the works view model and loads each tab for the project id, one
 * after another. Editing reruns this load; a confirmed, successful delete moves to the project
 * list.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Enums;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Clients;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Documents;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Locals;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Parkings;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Purchases;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Treasury;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Suppliers;
using CytaVex.Modules.Promotions.ViewModels.ProjectsList;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;

namespace CytaVex.Modules.Promotions.ViewModels.Project;

/// <summary>
/// The page of one programme: its header (name, address, status) and the tab view models, each
/// loaded for this project. The module aliases it to the projects menu entry.
/// </summary>
public partial class ProjectViewModel : LazyLoadedViewModelBase, IRoutableViewModel
{
    private readonly IProjectAppService _projectAppService;

    /// <summary>
    /// The project passed in is shown until the first load replaces it.
    /// </summary>
    public ProjectViewModel(IProjectAppService projectAppService, GetProjectDto project, IScreen hostScreen)
    {
        _projectAppService = projectAppService;
        Project = project;
        HostScreen = hostScreen;
        CurrentProjectStatus = project.CurrentProjectStatus;

        OverviewTabViewModel = ApplicationServiceProvider.CreateInstance<OverviewTabViewModel>();
        // Only the supplier tab gets the project id at construction; its LoadData call below takes
        // no id, while the other tabs receive it on each load.
        ProjectSupplierTabViewModel = ApplicationServiceProvider.CreateInstance<ProjectSupplierTabViewModel>(project.Id);
        ProjectApartmentTabViewModel = ApplicationServiceProvider.CreateInstance<ProjectApartmentTabViewModel>();
        ProjectLocauxTabViewModel = ApplicationServiceProvider.CreateInstance<ProjectLocauxTabViewModel>();
        ProjectParkingTabViewModel = ApplicationServiceProvider.CreateInstance<ProjectParkingTabViewModel>();
        ProjectClientTabViewModel = ApplicationServiceProvider.CreateInstance<ProjectClientTabViewModel>();
        ProjectDocumentTabViewModel = ApplicationServiceProvider.CreateInstance<ProjectDocumentTabViewModel>();
        ProjectPurchasesTabViewModel = ApplicationServiceProvider.CreateInstance<ProjectPurchasesTabViewModel>();
        ProjectTreasuryTabViewModel = ApplicationServiceProvider.CreateInstance<ProjectTreasuryTabViewModel>();

        // Back returns to the page the project was opened from.
        GoBackCommand = ReactiveCommand.CreateFromObservable(() => HostScreen.Router.NavigateBack.Execute());

        // The header's pencil and delete go the list's way; once deleted, the programmes list shows.
        EditProjectCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            // After the wizard returns, InitializeAsync runs again so the header and tabs show the
            // edited project.
            await ProjectListViewModel.ShowWizardAsync(Project.Id);
            await InitializeAsync();
        });
        DeleteProjectCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            // Short-circuits: DeleteProject runs only after confirmation, and navigation happens
            // only if it returns true.
            if (await ConfirmedAction.AskAsync(LanguageLocalizer.Instance["AreYouSureYouWantToDelete"], null, ConfirmationNature.Delete)
                && await ProjectListViewModel.DeleteProject(_projectAppService, Project.Id, this))
                await PageNavigationService.Instance.OpenPageAsync(typeof(ProjectListViewModel));
        });

        BeginLoading();
    }

    public string UrlPathSegment => "project";
    public IScreen HostScreen { get; }

    [Reactive] public GetProjectDto Project { get; set; }
    public string Title => Project?.Name;

    [Reactive] public ProjectStatus CurrentProjectStatus { get; set; }
    /// <summary>
    /// The four statuses offered in the header's status picker.
    /// </summary>
    public ObservableCollection<ProjectStatus> ProjectStatusTypes { get; } =
        new([ProjectStatus.InProgress, ProjectStatus.Completed, ProjectStatus.Retarded, ProjectStatus.Archived]);
    [Reactive] public bool IsStatusToggleOpen { get; set; }

    public DateTime? ProjectDate => Project?.ProjectDate;
    /// <summary>The header's date: the programme's, else the field's name.</summary>
    public string ProjectDatePlaceholder =>
        ProjectDate?.ToString("dd MMMM yyyy", LanguageLocalizer.Instance.Culture) ?? LanguageLocalizer.Instance["ProjectDate"];

    public OverviewTabViewModel OverviewTabViewModel { get; }
    public ProjectSupplierTabViewModel ProjectSupplierTabViewModel { get; }
    public ProjectApartmentTabViewModel ProjectApartmentTabViewModel { get; }
    public ProjectLocauxTabViewModel ProjectLocauxTabViewModel { get; }
    public ProjectParkingTabViewModel ProjectParkingTabViewModel { get; }
    public ProjectClientTabViewModel ProjectClientTabViewModel { get; }
    public ProjectDocumentTabViewModel ProjectDocumentTabViewModel { get; }
    public ProjectPurchasesTabViewModel ProjectPurchasesTabViewModel { get; }
    public ProjectTreasuryTabViewModel ProjectTreasuryTabViewModel { get; }

    /// <summary>
    /// The works tab's view model, made by the construction module for this programme.
    /// </summary>
    [Reactive] public object WorksVm { get; set; }

    public ReactiveCommand<Unit, IRoutableViewModel> GoBackCommand { get; }
    public ReactiveCommand<Unit, Unit> EditProjectCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteProjectCommand { get; }

    /// <summary>
    /// Reloads the project, read in a context of its own so that an edit saved since shows, then
    /// each tab for it.
    /// </summary>
    protected override async Task OnLoadAsync()
    {
        // If the lookup returns null, the project already held is kept, so Project is never set to
        // null here.
        Project = await ApplicationServiceProvider.CreatePerCallService<IProjectAppService>().GetProjectById(Project.Id) ?? Project;
        CurrentProjectStatus = Project.CurrentProjectStatus;
        // These properties are computed from Project, so they do not notify by themselves and are
        // raised here.
        this.RaisePropertyChanged(nameof(Title));
        this.RaisePropertyChanged(nameof(ProjectDate));
        this.RaisePropertyChanged(nameof(ProjectDatePlaceholder));
        // A new works view model is created on every load and replaces the previous one.
        WorksVm = ApplicationServiceProvider.ResolveService<CytaVex.Chantier.IConstructionUiHost>()
            .CreateWorksViewModel(PromotionCarrierProvider.Ref(Project.Id));

        // The tabs load one after another in this order; an exception in one stops the tabs after
        // it from loading.
        await OverviewTabViewModel.LoadData(Project.Id);
        await ProjectSupplierTabViewModel.LoadData();
        await ProjectApartmentTabViewModel.LoadData(Project.Id);
        await ProjectLocauxTabViewModel.LoadData(Project.Id);
        await ProjectParkingTabViewModel.LoadData(Project.Id);
        await ProjectClientTabViewModel.LoadData(Project.Id);
        await ProjectDocumentTabViewModel.LoadData(Project.Id);
        await ProjectPurchasesTabViewModel.LoadData(Project.Id);
        await ProjectTreasuryTabViewModel.LoadData(Project.Id);
    }
}
