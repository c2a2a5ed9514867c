namespace CytaVex.Modules.Accounting.ViewModels;

using System.Reactive;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Services;

/// <summary>
/// ViewModel for the AI ledger review board. It has the accounting entries of a period reviewed
/// and lays out the resulting alerts page by page.
/// </summary>
public class LedgerReviewViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly ILedgerReviewService _review;
    private List<ReviewAlertRow> _all = [];

    /// <param name="review">Review service.</param>
    /// <param name="screen">Owning router when created in-app so "Back" can navigate; null in tests.</param>
    public LedgerReviewViewModel(ILedgerReviewService review, IScreen? screen = null)
    {
        _review = review;
        HostScreen = screen!;
        var today = DateTime.Today;
        // The default range runs from January 1 of the current year to today.
        From = new DateTime(today.Year, 1, 1);
        To = today;
        RunCommand = ReactiveCommand.CreateFromTask(RunAsync);
        JustifyCommand = ReactiveCommand.CreateFromTask<ReviewAlertRow>(JustifyAsync);
        BeginJustifyCommand = ReactiveCommand.Create<ReviewAlertRow>(row =>
        {
            if (row != null)
                row.IsJustifying = !row.IsJustifying;
        });
        IsLoaded = true;
    }

    public IScreen HostScreen { get; }
    public string UrlPathSegment => Guid.NewGuid().ToString()[..5];

    [Reactive] public DateTime? From { get; set; }
    [Reactive] public DateTime? To { get; set; }

    /// <summary>True while the review is running.</summary>
    [Reactive] public bool IsRunning { get; set; }

    /// <summary>True once a review has been run at least once (distinguishes “no anomalies” from “not run”).</summary>
    [Reactive] public bool HasRun { get; set; }

    /// <summary>The alerts for the current page only — what the view displays.</summary>
    [Reactive] public List<ReviewAlertRow> Alerts { get; set; } = [];

    /// <summary>Computed from <see cref="Alerts"/>; its change is raised explicitly whenever the page is rebuilt.</summary>
    public bool HasAlerts => Alerts.Count > 0;

    /// <summary>Severity-count summary shown once a review has run.</summary>
    [Reactive] public string SummaryText { get; set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> RunCommand { get; }
    public ReactiveCommand<ReviewAlertRow, Unit> JustifyCommand { get; }
    public ReactiveCommand<ReviewAlertRow, Unit> BeginJustifyCommand { get; }

    private async Task RunAsync()
    {
        // A missing date or an end before the start makes this a silent no-op, and HasRun keeps
        // its previous value.
        if (From is not { } f || To is not { } t || t < f) return;
        IsRunning = true;
        try
        {
            var results = await _review.ReviewAsync(f, t);
            _all = results.Select(dto => new ReviewAlertRow(dto)).ToList();
            // A new result always starts on page 1, so a page number from an earlier run is not
            // reused.
            CurrentPage = 1;
            Slice();
            // The counts cover the whole result, not the current page. The format takes Critical,
            // Check and Minor in that order.
            SummaryText = string.Format(LanguageLocalizer.Instance["ReviewSummaryFormat"],
                results.Count(alert => alert.Severity == ReviewSeverity.Critical),
                results.Count(alert => alert.Severity == ReviewSeverity.Check),
                results.Count(alert => alert.Severity == ReviewSeverity.Minor));
            HasRun = true;
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Revue IA du journal");
            // The exception message is used as the localization key.
            DisplayError(LanguageLocalizer.Instance[ex.Message], 2);
        }
        finally { IsRunning = false; }
    }

    protected override Task LoadPageAsync()
    {
        Slice();
        return Task.CompletedTask;
    }

    private void Slice()
    {
        // Justifying the only alert on the last page can leave the skip count at or past the
        // remaining rows. In that case the view jumps back to page 1 rather than showing an empty
        // page. For example, a skip of 20 with 20 rows left resets to page 1.
        if (CurrentPage > 1 && PageSkipCount >= _all.Count) CurrentPage = 1;
        Alerts = _all.Skip(PageSkipCount).Take(PageSize).ToList();
        UpdatePagingTotals(_all.Count, Alerts.Count);
        // HasAlerts is not a reactive property, so its change must be raised by hand after every
        // rebuild of Alerts.
        this.RaisePropertyChanged(nameof(HasAlerts));
    }

    private async Task JustifyAsync(ReviewAlertRow row)
    {
        if (row == null) return;
        try
        {
            await _review.JustifyAsync(row.Dto.EntryId, row.Dto.RuleKey, row.Comment);
            // The row leaves the list only after the service call succeeds. On failure it stays
            // visible.
            _all = _all.Where(candidate => candidate != row).ToList();
            Slice();
        }
        catch (Exception ex) { DisplayError(LanguageLocalizer.Instance[ex.Message], 2); }
    }
}
