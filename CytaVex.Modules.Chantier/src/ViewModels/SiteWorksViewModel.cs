using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CytaVex.Carriers;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Chantier;
using CytaVex.Formatting;
using CytaVex.Projects;
using static CytaVex.Apps.MVVM.Services.Logging.AppLog;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>
/// Chantier de la fiche 360° d'un bien : ses <strong>phases</strong>, ses
/// <strong>jalons</strong>, son avancement, le budget par phase et ce qu'il
/// <strong>engage</strong> (commandes acceptées, facturé, payé).
/// <para>
/// Un bien sans chantier montre l'état vide ; un projet de construction aussi, mais
/// avec son propre message.
/// </para>
/// </summary>
public partial class SiteWorksViewModel : LazyLoadedViewModelBase
{
    private readonly CytaVex.Chantier.IConstructionAppService _construction;
    private readonly CytaVex.Projects.IProjectAppService _projects;
    private readonly IPhaseBudgetService _budgets;
    private readonly IPhaseBudgetDocumentService _budgetDocument;
    private readonly CarrierRef _site;

    public SiteWorksViewModel(
        CytaVex.Chantier.IConstructionAppService construction,
        CytaVex.Projects.IProjectAppService projects,
        IPhaseBudgetService budgets,
        IPhaseBudgetDocumentService budgetDocument,
        SiteWorksContext context)
    {
        _construction = construction;
        _projects = projects;
        _budgets = budgets;
        _budgetDocument = budgetDocument;
        _site = context.Site;

        RefreshCommand = ReactiveUI.ReactiveCommand.CreateFromTask(LoadAsync);
        AddPhaseCommand = ReactiveUI.ReactiveCommand.CreateFromTask(AddPhaseAsync);
        SaveBudgetCommand = ReactiveUI.ReactiveCommand.CreateFromTask<PhaseBudgetRow>(SaveBudgetAsync);
        PrintBudgetCommand = ReactiveUI.ReactiveCommand.CreateFromTask(PrintBudgetAsync);

        Acts = (SiteActsViewModel)ApplicationServiceProvider.CreateInstance(typeof(SiteActsViewModel), new SiteActsContext(context.Site));

        // Called last, once every field and command the load relies on is assigned.
        BeginLoading();
    }

    /// <summary>Fiche de la <strong>consultation</strong> — les
    /// avenants de ce chantier porté par ce projet.</summary>
    [Reactive] public SiteActsViewModel? Acts { get; set; }

    [Reactive] public ObservableCollection<SiteWorkPhaseRow> Phases { get; set; } = new();
    [Reactive] public ObservableCollection<SiteWorkMilestoneRow> Milestones { get; set; } = new();
    [Reactive] public ConstructionProgressDto? Progress { get; set; }

    /// <summary>Une ligne par phase, budget saisissable.</summary>
    [Reactive] public ObservableCollection<PhaseBudgetRow> BudgetRows { get; set; } = new();

    [Reactive] public PhaseBudgetReportDto? BudgetReport { get; set; }
    public bool HasPhases => Phases.Count > 0;
    public bool HasBudgetRows => BudgetRows.Count > 0;

    /// <summary>
    /// Only a strictly positive unallocated amount is flagged. Zero shows nothing.
    /// </summary>
    public bool HasUnallocated => BudgetReport is { Unallocated: > 0 };
    public string UnallocatedText => BudgetReport is null ? string.Empty : Money.Exact(BudgetReport.Unallocated);
    public string BudgetTotalText => BudgetReport is null ? string.Empty : Money.Exact(BudgetReport.BudgetTotal);
    public string CommittedTotalText => BudgetReport is null ? string.Empty : Money.Exact(BudgetReport.CommittedTotal);
    public string InvoicedTotalText => BudgetReport is null ? string.Empty : Money.Exact(BudgetReport.InvoicedTotal);
    public string PaidTotalText => BudgetReport is null ? string.Empty : Money.Exact(BudgetReport.PaidTotal);
    /// <summary>
    /// With no report, or a report without a gap total, a dash is shown instead of an amount.
    /// </summary>
    public string GapTotalText => BudgetReport?.GapTotal is { } gap ? Money.Exact(gap) : "—";
    public bool HasAnyBudget => BudgetReport is { HasAnyBudget: true };

    /// <summary>Le programme (un projet de construction) n'a pas encore de chantier
    /// — il y a un <strong>manque</strong> à signaler, pas une page vide.</summary>
    [Reactive] public bool IsProgramme { get; private set; }

    /// <summary>
    /// The same empty state serves both cases. Only the message and hint keys change for a
    /// construction project.
    /// </summary>
    public string EmptyMessage => LanguageLocalizer.Instance[IsProgramme ? "WorksNoneProject" : "WorksNone"];
    public string EmptyHint => LanguageLocalizer.Instance[IsProgramme ? "WorksNoneProjectHint" : "WorksNoneHint"];

    public bool HasMilestones => Milestones.Count > 0;

    // Avancement des phases
    // ====================================================================

    public string ProgressText => Progress is { PhaseCount: not 0 } ? $"{Progress.ProgressPercent:0.#} %" : string.Empty;
    public bool HasProgress => Progress is { PhaseCount: > 0 };

    /// <summary>Des phases ont <strong>dérapé</strong>.</summary>
    public bool IsLate => Progress is { LatePhaseCount: > 0 };
    public string LateText => Progress is null ? string.Empty : Plural.Sentence(
        Progress.LatePhaseCount, "PhasesLateOne", "PhasesLateMany");

    /// <summary>La prochaine étape datée — c'est ce que le chef de travaux regarde :
    /// <strong>quand</strong>, pas <strong>où en est</strong>.</summary>
    public string NextMilestoneText => Progress?.NextMilestoneDate is { } d
        ? $"{Progress.NextMilestoneName} — {FrenchTypography.ShortDate(d)}"
        : string.Empty;

    // Ce que le chantier engage
    // ====================================================================

    /// <summary>Ce que le chantier engage — commandes acceptées.</summary>
    [Reactive] public ConstructionCostDto? Cost { get; set; }

    public bool HasCost => Cost is { HasCommitment: true };
    public string CommittedText => Cost is null ? string.Empty : Money.Exact(Cost.CommittedInclTax);
    public string InvoicedText => Cost is null ? string.Empty : Money.Exact(Cost.InvoicedTotal);
    public string PaidText => Cost is null ? string.Empty : Money.Exact(Cost.PaidTotal);

    /// <summary>Ce qui reste à <strong>facturer</strong> sur l'engagé.</summary>
    public string ToInvoiceText => Cost is null ? string.Empty : Money.Exact(Cost.CommittedInclTax - Cost.InvoicedTotal);
    /// <summary>
    /// Text and flag differ on purpose. With 12 000 committed and 9 500 invoiced, the text shows 2
    /// 500 and the flag is true. When invoiced equals or exceeds committed, the text still shows
    /// the difference but the flag is false.
    /// </summary>
    public bool HasSomethingToInvoice => Cost is { } c && c.CommittedInclTax - c.InvoicedTotal > 0;

    /// <summary>
    /// Starts empty so that HasError is false before any failure.
    /// </summary>
    [Reactive] public string? ErrorMessage { get; set; } = string.Empty;
    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> AddPhaseCommand { get; }
    /// <summary>Enregistre le budget <strong>de référence</strong> d'une phase,
    /// puis relit l'état.</summary>
    public ReactiveCommand<PhaseBudgetRow, Unit> SaveBudgetCommand { get; }

    /// <summary>Ouvre le document « Budget par phase » du chantier.</summary>
    public ReactiveCommand<Unit, Unit> PrintBudgetCommand { get; }

    private async Task SaveBudgetAsync(PhaseBudgetRow? row)
    {
        // A null row is ignored without any message.
        if (row is null) return;

        // Le chiffre se lit tel qu'il est tapé ; un montant négatif ou
        // illisible est refusé, avec un message qui nomme le champ.
        AmountEntry entry = AmountEntry.Read(row.BudgetInput);
        // An unusable entry saves nothing and leaves the report as it was.
        if (!entry.IsUsable)
        {
            const string fields = "PhaseBudget";
            // {0} receives the localized field name and {1} the input as typed, trimmed. A
            // negative amount and an unreadable one each get their own message key.
            DisplayError(LanguageLocalizer.Instance[entry.Status == AmountEntryStatus.Negative
                ? "AmountFieldNegativeFormat"
                : "AmountFieldUnreadableFormat"]
                .Replace("{0}", LanguageLocalizer.Instance[fields])
                .Replace("{1}", row.BudgetInput.Trim()), 5);
            return;
        }

        try
        {
            await _budgets.SaveBudgetAsync(row.PhaseId, entry.Value);
            // Only the budget report and its rows are reread, not the phases or the cost.
            await LoadBudgetAsync();
        }
        catch (Exception ex)
        {
            // Les messages de cette couche sont des <strong>clés</strong>.
            Error(ex, "Enregistrement du budget de la phase {PhaseId}", row.PhaseId);
            DisplayError(LanguageLocalizer.Instance[ex.Message], 2);
        }
    }

    private async Task PrintBudgetAsync()
    {
        try
        {
            await _budgetDocument.OpenAsync(_site);
        }
        catch (Exception ex)
        {
            Error(ex, "Impression du budget par phase");
            // As when saving a budget, the exception message is looked up as a localization key.
            DisplayError(LanguageLocalizer.Instance[ex.Message], 2);
        }
    }

    /// <summary>
    /// Each budget is shown with at most two decimals and no trailing zeros, in the current
    /// culture. For example, 1200 becomes "1200" and 1250.5 becomes "1250.5". A phase with no
    /// budget gets an empty field.
    /// </summary>
    private async Task LoadBudgetAsync()
    {
        BudgetReport = await _budgets.GetReportAsync(_site);

        // Une <strong>ligne par phase</strong>, dans l'ordre du rapport.
        BudgetRows = new ObservableCollection<PhaseBudgetRow>(
            BudgetReport.Phases.Select(phase => new PhaseBudgetRow
            {
                Dto = phase,
                BudgetInput = phase.Budget is { } b ? b.ToString("0.##") : string.Empty
            }));

        // The totals and flags below are computed from BudgetReport and BudgetRows and are not
        // reactive themselves. Replacing those two properties notifies only their own names, so
        // each dependent one is raised here.
        this.RaisePropertyChanged(nameof(HasBudgetRows));
        this.RaisePropertyChanged(nameof(HasUnallocated));
        this.RaisePropertyChanged(nameof(UnallocatedText));
        this.RaisePropertyChanged(nameof(BudgetTotalText));
        this.RaisePropertyChanged(nameof(CommittedTotalText));
        this.RaisePropertyChanged(nameof(InvoicedTotalText));
        this.RaisePropertyChanged(nameof(PaidTotalText));
        this.RaisePropertyChanged(nameof(GapTotalText));
        this.RaisePropertyChanged(nameof(HasAnyBudget));
    }

    /// <summary>
    /// Lazy loading and RefreshCommand run the same load.
    /// </summary>
    protected override async Task OnLoadAsync() => await LoadAsync();

    public bool HasNextMilestone => Progress?.NextMilestoneDate is not null;

    /// <summary>
    /// Reads phases, milestones, progress, cost and budget of the site. Messages of the services
    /// are keys, shown translated.
    /// </summary>
    private async Task LoadAsync()
    {
        try
        {
            ErrorMessage = string.Empty;
            // A programme (promotion) is a construction project: without phases it lacks a site.
            IsProgramme = _site.Kind == "promotion";
            var phases = await _construction.GetPhasesAsync(_site);
            Phases = new ObservableCollection<SiteWorkPhaseRow>(
                phases.OrderBy(phase => phase.Order).Select(phase => new SiteWorkPhaseRow(phase)));
            var milestones = await _construction.GetMilestonesAsync(_site);
            Milestones = new ObservableCollection<SiteWorkMilestoneRow>(
                milestones.OrderBy(milestone => milestone.PlannedDate).Select(milestone => new SiteWorkMilestoneRow(milestone)));
            Progress = await _construction.GetProgressAsync(_site);
            Cost = await _construction.GetSiteCostAsync(_site);
            await LoadBudgetAsync();
        }
        catch (Exception ex)
        {
            Error(ex, "Chargement des travaux du chantier");
            ErrorMessage = LanguageLocalizer.Instance[ex.Message];
        }
        finally
        {
            Raise();
            Loaded(true);
        }
    }

    /// <summary>
    /// Same reason as in LoadBudgetAsync. The progress, milestone, cost and error texts are
    /// computed, so the view learns of new values only through these calls.
    /// </summary>
    private void Raise()
    {
        this.RaisePropertyChanged(nameof(HasPhases));
        this.RaisePropertyChanged(nameof(HasMilestones));
        this.RaisePropertyChanged(nameof(HasProgress));
        this.RaisePropertyChanged(nameof(ProgressText));
        this.RaisePropertyChanged(nameof(IsLate));
        this.RaisePropertyChanged(nameof(LateText));
        this.RaisePropertyChanged("HasNextMilestone");
        this.RaisePropertyChanged(nameof(NextMilestoneText));
        this.RaisePropertyChanged(nameof(HasCost));
        this.RaisePropertyChanged(nameof(CommittedText));
        this.RaisePropertyChanged(nameof(InvoicedText));
        this.RaisePropertyChanged(nameof(PaidText));
        this.RaisePropertyChanged(nameof(ToInvoiceText));
        this.RaisePropertyChanged(nameof(HasSomethingToInvoice));
        this.RaisePropertyChanged(nameof(HasError));
    }

    /// <summary>
    /// The editor gets no existing phase and a rank one past the current count. With three phases
    /// shown, the new phase is given rank 4.
    /// </summary>
    private async Task AddPhaseAsync()
    {
        // Nouvelle phase, rangée après les existantes.
        var editor = (AddEditConstructionPhaseViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(AddEditConstructionPhaseViewModel),
            new ConstructionPhaseEditorContext(_site, null, Phases.Count + 1));

        // A null result from the sliding panel ends here without a reload. Any other result
        // reloads the whole view, so the new phase shows up in its place.
        if (await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditConstructionPhaseViewModel>(editor, false, false, true, true) is null)
            return;

        await LoadAsync();
    }
}
