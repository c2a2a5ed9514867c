using CytaVex.Apps.MVVM.Services.Localization;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using CytaVex.Sav;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Sav.ViewModels;

/// <summary>
/// PV de levée de réserves : choix du projet, du lot et de la période, puis ouverture du rapport.
/// </summary>
public class ClearanceReportViewModel : LazyLoadedViewModelBase
{
    private readonly IReserveAppService _reserves;
    private readonly IProjectAppService _projects;
    private readonly IReserveClearanceReportService _report;
    private readonly Guid? _initialProject;

    public ClearanceReportViewModel(
        IReserveAppService reserves,
        IProjectAppService projects,
        IReserveClearanceReportService report,
        ClearanceReportContext context)
    {
        _reserves = reserves;
        _projects = projects;
        _report = report;
        _initialProject = context.ProjectId;

        To = DateTime.Today;
        // Start of the month two months back, so on the 20th of month M the range runs from the
        // 1st of M-2 to today.
        From = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-2);

        // Generation is enabled only while the last count found at least one cleared reserve.
        GenerateCommand = ReactiveCommand.CreateFromTask(
            GenerateAsync,
            this.WhenAnyValue(x => x.ResolvedCount, count => count > 0));
        CancelCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<ClearanceReportViewModel>(null));

        // Skip(1) sur chaque source ignore l'émission initiale (l'init traite déjà
        // le premier chargement) pour ne compter qu'une fois sur changement réel.
        this.WhenAnyValue(x => x.SelectedProject).Skip(1).Subscribe(project => _ = LoadScopesAsync());
        // Throttle waits for 150 ms of quiet, so a burst of changes gives one count. Throttle
        // emits off the UI thread, hence ObserveOn before touching bound properties.
        this.WhenAnyValue(x => x.SelectedScope, x => x.IsWholeProject, x => x.From, x => x.To)
            .Skip(1)
            .Throttle(System.TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(choice => _ = CountAsync());

        BeginLoading();
    }

    [Reactive] public List<GetProjectDto> Projects { get; set; } = [];
    [Reactive] public GetProjectDto? SelectedProject { get; set; }

    /// <summary>Périmètres distincts (lots) portant au moins une réserve levée sur le projet.</summary>
    [Reactive] public List<ReserveScopeDto> Scopes { get; set; } = [];
    [Reactive] public ReserveScopeDto? SelectedScope { get; set; }

    /// <summary>
    /// Périmètre de rapport = tout le projet (vrai) ou le lot de <see cref="SelectedScope"/> (faux).
    /// </summary>
    [Reactive] public bool IsWholeProject { get; set; }

    /// <summary>La case « tout le projet » n'a de sens que si le projet compte au moins un lot.</summary>
    public bool HasScopes => Scopes.Count > 0;

    [Reactive] public DateTime? From { get; set; }
    [Reactive] public DateTime? To { get; set; }

    /// <summary>Nombre de réserves levées dans la période ; conditionne la génération.</summary>
    [Reactive] public int ResolvedCount { get; private set; }
    public string PreviewText => Plural.Sentence(ResolvedCount, "ClearanceReportPreviewOne", "ClearanceReportPreviewMany");

    [Reactive] public string Error { get; set; } = string.Empty;
    public bool HasError => !string.IsNullOrEmpty(Error);

    public ReactiveCommand<Unit, Unit> GenerateCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    /// <summary>
    /// La période est requise : un rapport sans borne couvrirait toutes les levées de l'historique.
    /// </summary>
    private ClearanceReportRequestDto? Request()
    {
        // An incomplete choice yields null, which sets the count to zero and so disables
        // generation.
        if (SelectedProject == null || From == null || To == null) return null;
        if (!IsWholeProject && SelectedScope == null) return null;

        return new()
        {
            ProjectId = SelectedProject.Id,
            PropertyId = IsWholeProject ? null : SelectedScope!.PropertyId,
            From = From.Value.Date,
            To = To.Value.Date
        };
    }

    protected override async Task OnLoadAsync()
    {
        var all = await _projects.GetAllProjectsWithNoIncludeAsync();
        Projects = all.OrderBy(p => p.Name).ToList();
        // Stays null when the context gives no project or the project is not in the list.
        SelectedProject = Projects.FirstOrDefault(p => _initialProject != null && p.Id == _initialProject);

        await LoadScopesAsync();
    }

    private async Task LoadScopesAsync()
    {
        try
        {
            Scopes = SelectedProject is null
                ? new()
                : await _reserves.GetResolvedScopesAsync(SelectedProject.Id);
        }
        catch (System.Exception ex)
        {
            AppLog.Error(ex, "Chargement des lots de réserves levées");
            Scopes = new();
        }

        // Un seul lot : toutes les réserves levées sont de ce lot, proposer
        // « tout le projet » n'ouvrirait rien de plus ; le lot est alors présélectionné.
        SelectedScope = Scopes.Count == 1 ? Scopes[0] : null;
        // With no scope, or several, the default is the whole project. With exactly one, that
        // scope is used.
        IsWholeProject = Scopes.Count != 1;
        // HasScopes is computed, so it must be raised by hand after Scopes changes.
        this.RaisePropertyChanged(nameof(HasScopes));
        // Counts right away instead of waiting for the throttled observer.
        await CountAsync();
    }
    private async Task CountAsync()
    {
        var request = Request();
        if (request == null)
        {
            ResolvedCount = 0;
            // PreviewText is computed and must be raised whenever ResolvedCount changes.
            this.RaisePropertyChanged(nameof(PreviewText));
            return;
        }

        try
        {
            // The server filters only by project, lot and status. The period is applied
            // client-side.
            var filter = new ReserveFilterDto
            {
                ProjectId = request.ProjectId,
                PropertyId = request.PropertyId,
                Status = ReserveStatus.Resolved
            };
            var reserves = await _reserves.GetAsync(filter);
            // A resolved reserve without a ResolvedDate is never counted.
            ResolvedCount = reserves.Count(r => r.ResolvedDate.HasValue
                                                && r.ResolvedDate.Value.Date >= request.From
                                                && r.ResolvedDate.Value.Date <= request.To);
        }
        catch (System.Exception ex)
        {
            // A failed count reads as zero, disabling generation without showing an error.
            AppLog.Error(ex, "Comptage des réserves levées");
            ResolvedCount = 0;
        }

        this.RaisePropertyChanged(nameof(PreviewText));
    }
    private async Task GenerateAsync()
    {
        var request = Request();
        if (request == null) return;

        try
        {
            Error = string.Empty;
            this.RaisePropertyChanged(nameof(HasError));
            await _report.OpenAsync(request);
            // The panel closes only once the report opened. On failure it stays open with the
            // error.
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (System.Exception ex)
        {
            AppLog.Error(ex, "PV de levée de réserves");
            // The exception message is used as a localization key.
            Error = LanguageLocalizer.Instance[ex.Message];
            this.RaisePropertyChanged(nameof(HasError));
        }

    }
}
