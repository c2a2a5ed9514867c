/*
 * Holds a start and end date for the cash journal, both today at first, with shortcuts that set a
 * whole calendar month. PrintAsync checks the range and passes only the date parts to the journal
 * service. Validation messages and service failures are written to DayJournalError, and nothing is
 * thrown to the caller. Closing reports a null result, so the list page that opened the panel does
 * not reload.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Cashiers;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Cashier.ViewModels;

/// <summary>
/// The day journal panel of the cash register: a period (one day by default) whose journal is
/// printed through <see cref="ICashJournalService"/>.
/// </summary>
public class DayJournalPanelViewModel : ViewModelBase
{
    private readonly ICashJournalService _journal;

    public DayJournalPanelViewModel(ICashJournalService journal)
    {
        _journal = journal;
        DayJournalDate = DateTime.Today;
        DayJournalEndDate = DateTime.Today;

        ThisMonthCommand = ReactiveCommand.Create(() => SetMonth(DateTime.Today));
        LastMonthCommand = ReactiveCommand.Create(() => SetMonth(DateTime.Today.AddMonths(-1)));
        PrintCommand = ReactiveCommand.CreateFromTask(PrintAsync);
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<DayJournalPanelViewModel>(null));
    }

    [Reactive] public DateTime? DayJournalDate { get; set; }
    [Reactive] public DateTime? DayJournalEndDate { get; set; }
    [Reactive] public string DayJournalError { get; set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> ThisMonthCommand { get; }
    public ReactiveCommand<Unit, Unit> LastMonthCommand { get; }
    public ReactiveCommand<Unit, Unit> PrintCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    private void SetMonth(DateTime inMonth)
    {
        // First day of the given month; adding a month and taking one day gives the last day. A
        // day in a 30-day month gives the 1st to the 30th.
        DayJournalDate = new DateTime(inMonth.Year, inMonth.Month, 1);
        DayJournalEndDate = DayJournalDate.Value.AddMonths(1).AddDays(-1);
    }

    /// <summary>
    /// Prints the journal of the period; a missing or reversed period is refused on the panel.
    /// </summary>
    public async Task PrintAsync()
    {
        // Cleared first so an old message does not stay after a new attempt.
        DayJournalError = string.Empty;
        // Both dates are required; a cleared date picker leaves null here.
        if (DayJournalDate is not { } from || DayJournalEndDate is not { } to)
        {
            DayJournalError = LanguageLocalizer.Instance["DateRequired"];
            return;
        }
        // Times are ignored, so the same day for start and end is accepted.
        if (to.Date < from.Date)
        {
            DayJournalError = LanguageLocalizer.Instance["EndDateBeforeStartDate"];
            return;
        }

        try
        {
            await _journal.OpenRangeAsync(from.Date, to.Date);
        }
        catch (Exception ex)
        {
            // The base exception's message shows the innermost cause when the error arrives
            // wrapped.
            DayJournalError = ex.GetBaseException().Message;
        }
    }
}
