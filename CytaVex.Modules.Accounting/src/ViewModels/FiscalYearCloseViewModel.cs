/*
 * Lets the user close fiscal years, export a year's ledger to CSV, post depreciation for a chosen
 * year and run an advisory review before closing. LoadAsync builds one row per year, each flagged
 * open or closed by the fiscal year service. Closing takes two steps: CloseYearCommand only
 * records the pending row and opens a confirmation, and ConfirmCloseCommand performs the close,
 * writes a summary and reloads the rows. Close and export share LastResultSummary and LastError.
 * The Has* flags are computed properties, so they are raised by hand after those texts change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modules.Accounting.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Accounting.ViewModels;

public class FiscalYearCloseViewModel : LazyLoadedViewModelBase, IRoutableViewModel
{
    private readonly IFiscalYearService _fiscalYear;
    private readonly IDepreciationService _depreciation;
    private readonly IAccountingExportService _export;
    /// <summary>
    /// Number of rows LoadAsync builds: if the current year is Y, the rows run from Y-1 down to
    /// Y-6.
    /// </summary>
    private const int YearsOffered = 6;

    [Reactive] public System.Collections.ObjectModel.ObservableCollection<FiscalYearRow> Years { get; set; } = new();
    [Reactive] public bool IsBusy { get; set; }
    [Reactive] public string? LastResultSummary { get; set; } = string.Empty;
    /// <summary>
    /// Computed and not reactive, so setting LastResultSummary does not notify this flag; callers
    /// raise it themselves.
    /// </summary>
    public bool HasLastResult => !string.IsNullOrEmpty(LastResultSummary);
    [Reactive] public string? LastError { get; set; } = string.Empty;
    public bool HasLastError => !string.IsNullOrEmpty(LastError);

    // Apercu IA de pre-cloture (consultatif).
    [Reactive] public string? ReviewResultText { get; set; } = string.Empty;
    public bool HasReviewResult => !string.IsNullOrEmpty(ReviewResultText);
    [Reactive] public bool IsReviewRunning { get; set; }

    /// <summary>Lance la revue IA de l'exercice a cloturer (consultatif). N'AccepteJAMAIS
    /// de proposition : la cloture reste un acte explicite et humain. Degrade sans IA.</summary>
    public ReactiveCommand<Unit, Unit> RunReviewCommand { get; }

    /// <summary>
    /// Reviews only the year awaiting confirmation, so it does nothing unless CloseYearCommand has
    /// set PendingYear. The review service is resolved on each run.
    /// </summary>
    private async Task RunReviewAsync()
    {
        var year = PendingYear;
        if (year is null)
        {
            return;
        }
        IsReviewRunning = true;
        try
        {
            var reviewService = ApplicationServiceProvider.ResolveService<ILedgerReviewService>();
            // The review covers the whole calendar year, from January 1 to December 31 of the
            // pending row's year.
            var alerts = await reviewService.ReviewAsync(new DateTime(year.Year, 1, 1), new DateTime(year.Year, 12, 31));

            // The clean text is chosen when there are no alerts; either format receives the
            // critical alert count first and the total alert count second.
            ReviewResultText = string.Format(
                LanguageLocalizer.Instance[alerts.Count == 0 ? "ReviewPreCloseClean" : "ReviewPreCloseFormat"],
                alerts.Count(static a => a.Severity == ReviewSeverity.Critical), alerts.Count);
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Revue IA pré-clôture");
            // Any failure, including failure to resolve the review service, shows a generic
            // unavailable message instead of setting LastError.
            ReviewResultText = LanguageLocalizer.Instance["ReviewUnavailable"];
        }
        finally
        {
            IsReviewRunning = false;
            // Raised in finally so the view sees the new text on both success and failure.
            this.RaisePropertyChanged(nameof(HasReviewResult));
        }
    }

    // confirmation de cloture
    [Reactive] public FiscalYearRow? PendingYear { get; set; }
    [Reactive] public bool IsConfirmOpen { get; set; }
    /// <summary>
    /// Computed from PendingYear; RaiseConfirmState notifies the view after PendingYear changes.
    /// </summary>
    public string ConfirmQuestion => PendingYear is null ? string.Empty : string.Format(LanguageLocalizer.Instance["ConfirmCloseYear"], PendingYear.Year);

    public FiscalYearCloseViewModel(IFiscalYearService fiscalYear, IDepreciationService depreciation, IAccountingExportService export, IScreen? screen = null)
    {
        _fiscalYear = fiscalYear;
        _depreciation = depreciation;
        _export = export;
        HostScreen = screen;

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        CloseYearCommand = ReactiveCommand.CreateFromTask<FiscalYearRow>(CloseYearAsync);
        ExportYearCommand = ReactiveCommand.CreateFromTask<FiscalYearRow>(ExportYearAsync);
        RunReviewCommand = ReactiveCommand.CreateFromTask(RunReviewAsync);
        ConfirmCloseCommand = ReactiveCommand.CreateFromTask(ConfirmCloseAsync);
        // Cancelling clears the pending year and any error, but keeps the last result summary.
        CancelCloseCommand = ReactiveCommand.Create(() =>
        {
            IsConfirmOpen = false;
            PendingYear = null;
            LastError = string.Empty;
            RaiseConfirmState();
        });

        // lance automatiquement le chargement a l'ouverture (etat centralise)
        BeginLoading();
    }

    public IScreen? HostScreen { get; }
    /// <summary>
    /// Each read returns the first five characters of a new GUID, so two reads give different
    /// values.
    /// </summary>
    public string UrlPathSegment => System.Guid.NewGuid().ToString()[..5];

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<FiscalYearRow, Unit> CloseYearCommand { get; }
    public ReactiveCommand<FiscalYearRow, Unit> ExportYearCommand { get; }

    /// <summary>Livre comptable de l'année pour le comptable (FEC).</summary>
    private async Task ExportYearAsync(FiscalYearRow? row)
    {
        if (row is null)
        {
            return;
        }

        try
        {
            // An empty export only shows a message; no file is written.
            var export = await _export.BuildFecAsync(row.Year);

            if (export.Rows.Count == 0)
            {
                LastResultSummary = LanguageLocalizer.Instance["ExportForAccountantEmpty"];
                this.RaisePropertyChanged(nameof(HasLastResult));
                return;
            }

            // Each row is turned into a list of objects for the CSV exporter.
            var exported = await CsvExporter.ExportAsync(export.FileName, export.Columns,
                export.Rows.Select(r => r.Cast<object>().ToList()));

            // If the exporter returns false, no summary or error is shown.
            if (exported)
            {
                LastResultSummary = string.Format(
                    LanguageLocalizer.Instance["ExportForAccountantDoneFormat"],
                    export.Year, export.EntryCount, export.Rows.Count,
                    Money.Exact(export.TotalDebit), Money.Exact(export.TotalCredit));
                this.RaisePropertyChanged(nameof(HasLastResult));
            }
        }
        catch (Exception exception)
        {
            // The exception message is used as a localization key, not shown as it is.
            LastError = LanguageLocalizer.Instance[exception.Message];
            RaiseConfirmState();
        }
    }
    public ReactiveCommand<Unit, Unit> ConfirmCloseCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCloseCommand { get; }

    /// <summary>
    /// Defaults to the previous calendar year, the same year as the first closable row.
    /// </summary>
    [Reactive] public int DepreciationYear { get; set; } = DateTime.Today.Year - 1;
    [Reactive] public string? DepreciationSummary { get; set; } = string.Empty;
    public bool HasDepreciationSummary => !string.IsNullOrEmpty(DepreciationSummary);

    /// <summary>Génère les dotations des immobilisations amortissables pour l'année choisie
    /// (idempotent, immobilier seulement).</summary>
    public ReactiveCommand<Unit, Unit> GenerateDepreciationCommand =>
        ReactiveCommand.CreateFromTask(async () =>
        {
            try
            {
                var run = await _depreciation.GenerateYearAsync(DepreciationYear);
                // The summary joins the posted count, the total depreciation amount in
                // parentheses, and the count already done for that year.
                DepreciationSummary = Plural.Sentence(run.Posted, "DepreciationPostedOne", "DepreciationPostedMany") +
                                      $" ({Money.Exact(run.TotalDotation)}), " +
                                      Plural.Format(run.AlreadyDone, "DepreciationAlreadyDoneOne", "DepreciationAlreadyDoneMany");
            }
            catch (Exception exception)
            {
                // Errors appear in the depreciation summary itself, not in LastError.
                DepreciationSummary = exception.Message;
            }
            finally
            {
                this.RaisePropertyChanged(nameof(HasDepreciationSummary));
            }
        });

    /// <summary>
    /// Initial load; RefreshCommand and ConfirmCloseAsync call LoadAsync directly.
    /// </summary>
    protected override async Task OnLoadAsync() => await LoadAsync();

    private async Task LoadAsync()
    {
        try
        {
            // The current year is still running, so the newest row is the previous year.
            var mostRecent = DateTime.Today.Year - 1; // on peut clôturer l'exercice achevé
            var rows = new List<FiscalYearRow>();
            for (var year = mostRecent; year > mostRecent - YearsOffered; year--)
            {
                // The closed status is fetched one year at a time, one awaited call per row.
                rows.Add(new FiscalYearRow(year, await _fiscalYear.IsClosedAsync(year)));
            }

            // The whole collection is replaced rather than changed in place, so the reactive Years
            // property notifies the view.
            Years = new System.Collections.ObjectModel.ObservableCollection<FiscalYearRow>(rows);
        }
        catch (Exception exception)
        {
            // On failure Years keeps its previous rows.
            DisplayError(exception.Message);
        }
    }

    private Task CloseYearAsync(FiscalYearRow? row)
    {
        // Ignores null rows, years already closed, and clicks while a close is running. Nothing is
        // closed here; it only opens the confirmation.
        if (row is null || IsBusy || row.IsClosed)
        {
            return Task.CompletedTask;
        }

        PendingYear = row;
        LastError = string.Empty;
        IsConfirmOpen = true;
        RaiseConfirmState();
        return Task.CompletedTask;
    }

    private async Task ConfirmCloseAsync()
    {
        var year = PendingYear;
        if (year is null)
        {
            return;
        }

        // IsBusy makes CloseYearAsync ignore new requests until this close finishes.
        IsBusy = true;
        LastError = string.Empty;
        try
        {
            var result = await _fiscalYear.CloseYearAsync(year.Year);
            var localizer = LanguageLocalizer.Instance;
            // Zero counts as profit. The amount is printed as an absolute value, so a Result of
            // -1500 shows as the loss label with 1,500.00 under N2 formatting in a culture using
            // comma separators.
            var resultLabel = result.Result >= 0 ? localizer["Profit"] : localizer["Loss"];
            LastResultSummary = $"{result.Year} — {localizer["TotalIncome"]}: {result.TotalIncome:N2} · {localizer["TotalExpense"]}: {result.TotalExpense:N2} · {resultLabel}: {Math.Abs(result.Result):N2}";

            // The confirmation is closed only on success; on failure it stays open and shows
            // LastError.
            IsConfirmOpen = false;
            PendingYear = null;
            // Reloading makes the closed year's row show its new closed state.
            await LoadAsync();
        }
        catch (Exception exception)
        {
            LastError = exception.Message;
        }
        finally
        {
            IsBusy = false;
            RaiseConfirmState();
        }
    }

    /// <summary>
    /// Notifies the computed properties that depend on LastResultSummary, LastError and
    /// PendingYear, since their setters do not notify them.
    /// </summary>
    private void RaiseConfirmState()
    {
        this.RaisePropertyChanged(nameof(HasLastResult));
        this.RaisePropertyChanged(nameof(HasLastError));
        this.RaisePropertyChanged(nameof(ConfirmQuestion));
    }
}
