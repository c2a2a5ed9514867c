/*
 * Backs the detail page for one employee: it loads the employee whose id is in the injected
 * context and fills display strings for identity, contract, pay, pay history, attached documents,
 * the current year's leave balance and leaves, and the current month's expense claims. The
 * constructor wires the commands and calls BeginLoading, and OnLoadAsync runs ReloadAsync before
 * calling Loaded(true). Every action that changes data calls its service and then ReloadAsync, so
 * the page is rebuilt from the services rather than patched in place. Failures are shown through
 * Report, which turns a string into Message via the localizer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Enums;
using CytaVex.Files;
using CytaVex.Formatting;
using CytaVex.Hr;
using CytaVex.Modularity;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Hr.ViewModels;

/// <summary>Fiche d'un salarié : identité, rémunération, suspendre / réactiver / sortir.</summary>
public class EmployeeDetailViewModel : LazyLoadedViewModelBase, IEntityPage
{
    private readonly IEmployeeService _employees;
    private readonly IFilesService _files;
    private readonly ILeaveService _leaves;
    private readonly IExpenseService _expenses;
    private readonly IWorkCertificateDocumentService _certificate;
    /// <summary>
    /// Supplies the EmployeeId used by every service call here, including the initial fetch, so
    /// commands do not depend on Employee having loaded.
    /// </summary>
    private readonly EmployeeDetailContext _context;

    public EmployeeDetailViewModel(IEmployeeService employees, IFilesService files, ILeaveService leaves, IExpenseService expenses, IWorkCertificateDocumentService certificate, EmployeeDetailContext context)
    {
        _employees = employees;
        _files = files;
        _leaves = leaves;
        _expenses = expenses;
        _certificate = certificate;
        _context = context;
        // Closes this panel with a null result.
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<EmployeeDetailViewModel>(null));
        EditCommand = ReactiveCommand.CreateFromTask(EditAsync);
        AddRateCommand = ReactiveCommand.CreateFromTask(AddRateAsync);
        SuspendCommand = ReactiveCommand.CreateFromTask(() => SetStatusAsync(EmployeeStatus.Suspended));
        ReactivateCommand = ReactiveCommand.CreateFromTask(() => SetStatusAsync(EmployeeStatus.Active));
        ExitCommand = ReactiveCommand.CreateFromTask(ExitAsync);
        AddDocumentCommand = ReactiveCommand.CreateFromTask(AddDocumentAsync);
        WorkCertificateCommand = ReactiveCommand.CreateFromTask(WorkCertificateAsync);
        // A null row is ignored; otherwise the attached file's Url is opened.
        OpenDocumentCommand = ReactiveCommand.Create<EmployeeFileRow>(row => { if (row is not null) Helpers.UrlUtils.OpenUrl(row.File.Url); });
        BeginLoading();
    }

    [Reactive] public EmployeeDto? Employee { get; set; }
    /// <summary>
    /// Computed rather than reactive, so ReloadAsync raises its change by hand after setting
    /// Employee.
    /// </summary>
    public bool HasEmployee => Employee is not null;
    /// <summary>
    /// Before the first load this yields an "employee" reference with Guid.Empty.
    /// </summary>
    public EntityRef EntityRef => new("employee", Employee?.Id ?? System.Guid.Empty);
    public string EntityDisplayName => Employee?.FullName ?? string.Empty;

    [Reactive] public string Title { get; set; } = string.Empty;
    [Reactive] public string Subtitle { get; set; } = string.Empty;
    [Reactive] public string StatusLabel { get; set; } = string.Empty;
    [Reactive] public string ContractText { get; set; } = string.Empty;
    [Reactive] public string SalaryText { get; set; } = "—";
    [Reactive] public string DailyCostText { get; set; } = "—";
    /// <summary>
    /// IsExited, IsSuspended and CanSuspend all read Employee.Status and are re-raised together at
    /// the end of ReloadAsync.
    /// </summary>
    public bool IsExited => Employee?.Status == EmployeeStatus.Exited;
    public bool IsSuspended => Employee?.Status == EmployeeStatus.Suspended;
    /// <summary>Suspendre n'a de sens que pour un salarié en activité.</summary>
    public bool CanSuspend => Employee is { Status: EmployeeStatus.Active or EmployeeStatus.Pending };
    [Reactive] public string ExitText { get; set; } = string.Empty;

    /// <summary>Historique des changements de rémunération.</summary>
    [Reactive] public List<EmployeeRateRow> Rates { get; set; } = [];
    /// <summary>
    /// HasRates, HasYearLeaves and HasDocuments read list counts; replacing a list does not notify
    /// them, so ReloadAsync raises them explicitly.
    /// </summary>
    public bool HasRates => Rates.Count > 0;
    /// <summary>Ajout d'une ligne d'historique : date d'effet (défaut aujourd'hui).</summary>
    [Reactive] public System.DateTime? RateFrom { get; set; } = System.DateTime.Today;
    /// <summary>Ajout d'une ligne d'historique : salaire mensuel brut.</summary>
    [Reactive] public string RateSalaryText { get; set; } = string.Empty;
    /// <summary>Ajout d'une ligne d'historique : taux journalier.</summary>
    [Reactive] public string RateDailyText { get; set; } = string.Empty;

    /// <summary>Solde de congés de l'année en cours.</summary>
    [Reactive] public string BalanceText { get; set; } = string.Empty;
    /// <summary>Le salarié a épuisé son droit.</summary>
    [Reactive] public bool IsBalanceExhausted { get; set; }
    /// <summary>Congés de l'année, hors refus.</summary>
    [Reactive] public List<EmployeeLeaveRow> YearLeaves { get; set; } = [];
    public bool HasYearLeaves => YearLeaves.Count > 0;

    /// <summary>Synthèse des notes de frais du mois en cours (soumis, validés, remboursés).</summary>
    [Reactive] public string MonthExpensesText { get; set; } = string.Empty;

    /// <summary>Documents rattachés à la fiche.</summary>
    [Reactive] public List<EmployeeFileRow> Documents { get; set; } = [];
    public bool HasDocuments => Documents.Count > 0;
    /// <summary>Zone de saisie du motif de sortie (affichée au 1er clic sur « Sortir »).</summary>
    [Reactive] public bool IsExiting { get; set; }
    [Reactive] public string ExitReason { get; set; } = string.Empty;
    [Reactive] public string Message { get; set; } = string.Empty;
    /// <summary>
    /// Raised by Report whenever Message is set.
    /// </summary>
    public bool HasMessage => !string.IsNullOrEmpty(Message);

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    public ReactiveCommand<Unit, Unit> EditCommand { get; }
    /// <summary>Ajoute une ligne d'historique de rémunération.</summary>
    public ReactiveCommand<Unit, Unit> AddRateCommand { get; }
    public ReactiveCommand<Unit, Unit> SuspendCommand { get; }
    public ReactiveCommand<Unit, Unit> ReactivateCommand { get; }
    public ReactiveCommand<Unit, Unit> ExitCommand { get; }
    /// <summary>Téléverse un document de la fiche.</summary>
    public ReactiveCommand<Unit, Unit> AddDocumentCommand { get; }
    /// <summary>Ouvre l'attestation de travail du salarié.</summary>
    public ReactiveCommand<Unit, Unit> WorkCertificateCommand { get; }
    public ReactiveCommand<EmployeeFileRow, Unit> OpenDocumentCommand { get; }

    /// <summary>
    /// Loaded(true) is reached only after ReloadAsync completes; an exception from any service call
    /// there skips it.
    /// </summary>
    protected override async Task OnLoadAsync()
    {
        await ReloadAsync();
        Loaded(true);
    }

    private async Task ReloadAsync()
    {
        // The result is used directly, with no null check before its members are read.
        var dto = await _employees.GetAsync(_context.EmployeeId);
        Employee = dto;
        this.RaisePropertyChanged(nameof(HasEmployee));

        Title = dto.FullName;
        // Empty parts are dropped before joining: Number "E-042" with no Position gives "E-042",
        // with both set it gives "E-042 · Welder".
        Subtitle = string.Join(" · ", new[] { dto.Number, dto.Position }.Where(part => !string.IsNullOrEmpty(part)));
        // The resource key is built from the enum name, so status Suspended looks up
        // "EmployeeStatusSuspended"; the contract kind on the next line follows the same pattern.
        StatusLabel = LanguageLocalizer.Instance[$"EmployeeStatus{dto.Status}"];
        var contract = LanguageLocalizer.Instance[$"EmployeeContract{dto.ContractKind}"];
        // The end-date suffix is added only when ContractEndAt has a value; otherwise ContractText
        // is the contract label alone.
        ContractText = contract + (dto.ContractEndAt is { } end ? " — " + string.Format(LanguageLocalizer.Instance["EmployeeCddEndsFormat"], FrenchTypography.ShortDate(end)) : string.Empty);
        SalaryText = dto.MonthlySalary is { } salary ? Money.Format(salary) : "—";
        DailyCostText = dto.DailyCost is { } daily ? Money.Format(daily) : "—";
        // Empty unless ExitedAt is set; the format receives the short exit date and the stored
        // reason.
        ExitText = dto.ExitedAt is { } exited ? string.Format(LanguageLocalizer.Instance["EmployeeExitedFormat"], FrenchTypography.ShortDate(exited), dto.ExitReason) : string.Empty;

        var rates = await _employees.GetRatesAsync(dto.Id);
        Rates = rates.Select(rate => new EmployeeRateRow(rate)).ToList();

        var docs = await _files.GetAllFileByModuleAndId(Module.Employe, dto.Id);
        Documents = docs.Select(file => new EmployeeFileRow(file)).ToList();

        int year = System.DateTime.Today.Year;
        var balance = await _leaves.BalanceAsync(dto.Id, year);
        // The "0.#" format shows at most one decimal, so 25 displays as "25" and 2.5 as "2.5".
        BalanceText = string.Format(LanguageLocalizer.Instance["EmployeeBalanceFormat"], balance.Entitled.ToString("0.#"), balance.Taken.ToString("0.#"), balance.Remaining.ToString("0.#"));
        // A negative remaining balance also counts as exhausted.
        IsBalanceExhausted = balance.Remaining <= 0;

        // Leaves are requested for the whole calendar year of today, January 1 to December 31.
        var leaves = await _leaves.GetLeavesAsync(employeeId: dto.Id, from: new System.DateTime(year, 1, 1), to: new System.DateTime(year, 12, 31));
        // Refused leaves are dropped and the rest listed with the latest start date first.
        YearLeaves = leaves.Where(leave => leave.Status is not LeaveStatus.Refused)
            .OrderByDescending(leave => leave.From)
            .Select(leave => new EmployeeLeaveRow(leave)).ToList();

        // The range runs from the 1st of today's month to its last day, because adding a month and
        // subtracting a day lands on day 28 to 31 as the month requires.
        var monthStart = new System.DateTime(System.DateTime.Today.Year, System.DateTime.Today.Month, 1);
        var claims = await _expenses.GetExpensesAsync(employeeId: dto.Id, from: monthStart, to: monthStart.AddMonths(1).AddDays(-1));
        // Totals one status only; claims with other statuses are not counted, and an empty list
        // gives 0 for each total.
        decimal Sum(ExpenseStatus status) => claims.Where(claim => claim.Status == status).Sum(claim => claim.Amount);
        MonthExpensesText = string.Format(LanguageLocalizer.Instance["EmployeeMonthExpensesFormat"], Money.Format(Sum(ExpenseStatus.Declared)), Money.Format(Sum(ExpenseStatus.Approved)), Money.Format(Sum(ExpenseStatus.Refunded)));
        // Raised last, after Employee and all lists have been replaced, so bound views see the
        // final values.
        foreach (var name in new[] { nameof(HasRates), nameof(HasDocuments), nameof(IsExited), nameof(IsSuspended), nameof(CanSuspend), nameof(HasYearLeaves) }) this.RaisePropertyChanged(name);
    }

    private async Task EditAsync()
    {
        var dto = Employee;
        if (dto is null) return;
        // The editor receives a context built from the loaded DTO; the page reloads once the
        // sliding panel returns, whatever its result.
        var vm = (AddEditEmployeeViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditEmployeeViewModel), new EmployeeEditorContext(dto));
        await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditEmployeeViewModel>(vm);
        await ReloadAsync();
    }

    /// <summary>Nouvelle ligne d'historique = nouveau salaire effectif à compter de la date.</summary>
    private async Task AddRateAsync()
    {
        // Both amounts are required; ParseAmount yields null for unparsable or negative text,
        // which stops the add with a message.
        if (ParseAmount(RateSalaryText) is not { } salary || ParseAmount(RateDailyText) is not { } daily)
        {
            Report("EmployeeRateNeedsAmounts");
            return;
        }
        try
        {
            // With no date chosen, the new rate takes effect today.
            await _employees.AddRateAsync(_context.EmployeeId, RateFrom ?? System.DateTime.Today, salary, daily);
            // The amount inputs are cleared only after the service accepted the line; RateFrom
            // keeps its value for the next entry.
            RateSalaryText = string.Empty;
            RateDailyText = string.Empty;
            await ReloadAsync();
            Report("EmployeeRateSaved");
        }
        catch (System.Exception ex) { Report(ex.Message); }
    }

    private async Task SetStatusAsync(EmployeeStatus status)
    {
        // The reload runs only when the status change succeeded; on failure the page keeps its
        // current data and shows the message.
        try { await _employees.SetStatusAsync(_context.EmployeeId, status); await ReloadAsync(); }
        catch (System.Exception ex) { Report(ex.Message); }
    }

    /// <summary>Sortie en deux temps : le 1er clic affiche le champ « motif »,
    /// le 2e sort le salarié à la date du jour.</summary>
    private async Task ExitAsync()
    {
        // The first call only reveals the reason field; the status changes on the next call, with
        // ExitReason passed as typed, even if empty.
        if (!IsExiting) { IsExiting = true; return; }
        try
        {
            await _employees.SetStatusAsync(_context.EmployeeId, EmployeeStatus.Exited, System.DateTime.Today, ExitReason);
            // Hides the reason field again before the reload so the page reflects the exited
            // state.
            IsExiting = false;
            await ReloadAsync();
        }
        catch (System.Exception ex) { Report(ex.Message); }
    }

    /// <summary>Téléverse un document sur la fiche salarié.</summary>
    private async Task AddDocumentAsync()
    {
        var vm = new AddEditDocumentViewModel(Module.Employe, _context.EmployeeId);
        // A null result from the panel means nothing was saved, so no reload is done.
        if (await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditDocumentViewModel>(vm) is null) return;
        await ReloadAsync();
    }

    /// <summary>Attestation de travail du salarié.</summary>
    private async Task WorkCertificateAsync()
    {
        // An AppException's message is shown through Report, while any other exception is logged
        // and replaced by the generic "UnexpectedError" key.
        try { await _certificate.OpenAsync(_context.EmployeeId); }
        catch (CytaVex.Domain.AppException ex) { Report(ex.Message); }
        catch (System.Exception ex) { AppLog.Error(ex, "Attestation de travail"); Report("UnexpectedError"); }
    }

    private void Report(string key)
    {
        // The argument is always looked up in the localizer, including exception messages passed
        // in by the callers.
        Message = LanguageLocalizer.Instance[key];
        this.RaisePropertyChanged(nameof(HasMessage));
    }

    internal static decimal? ParseAmount(string text)
    {
        // Spaces are removed and commas become dots before an invariant-culture parse, so "1
        // 234,50" becomes "1234.50" and parses to 1234.50, while "1.234,50" becomes "1.234.50" and
        // fails, returning null.
        if (!decimal.TryParse(text.Replace(" ", string.Empty).Replace(",", "."),
                System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var amount))
            return null;
        // Zero is accepted; only negative amounts are rejected as null.
        return amount < 0 ? null : amount;
    }
}
