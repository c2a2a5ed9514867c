/*
 * Shows a searchable, paged list of loans: LoadAsync fetches all loans into memory once, and Slice
 * then filters and pages that copy locally, so typing or paging needs no service call. LoadAsync
 * also rebuilds the summary of active loans. Opening, posting due payments and deleting each
 * finish by calling LoadAsync, so the rows and summary reflect the service after every change.
 * Exceptions caught here become localized error text instead of propagating.
 */
namespace CytaVex.Modules.Accounting.ViewModels.Treasury;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Treasury;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

public class LoansViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly ILoanService _loans;
    /// <summary>
    /// Unfiltered result of the last successful load; Slice only reads it.
    /// </summary>
    private List<LoanDto> _all = new();

    protected override IReadOnlyCollection<string> WatchedEntities => new[] { "Loan" };

    public LoansViewModel(ILoanService loans, IScreen? screen = null)
    {
        _loans = loans;
        HostScreen = screen!;

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        AddCommand = ReactiveCommand.CreateFromTask(() => OpenAsync(null));
        OpenCommand = ReactiveCommand.CreateFromTask<LoanRow>(row => OpenAsync(row?.Dto));
        DeleteCommand = ReactiveCommand.CreateFromTask<LoanRow>(DeleteAsync);
        PostDueCommand = ReactiveCommand.CreateFromTask(PostDueAsync);

        // Skip(1) drops the value emitted at subscription. Throttle waits for a 200 ms pause in
        // typing, and the filter then restarts on page 1 on the UI thread, because Rows is bound
        // to the view.
        this.WhenAnyValue(x => x.Search)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(200))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => { CurrentPage = 1; Slice(); });

        CurrentPage = 1;
        BeginLoading();
    }

    public string? UrlPathSegment => "loans";
    public IScreen HostScreen { get; }

    [Reactive] public ObservableCollection<LoanRow> Rows { get; set; } = new();
    [Reactive] public string Search { get; set; } = string.Empty;
    [Reactive] public string ErrorMessage { get; set; } = string.Empty;
    /// <summary>
    /// HasError, HasRows and HasMessage are computed, so code that changes their sources raises
    /// PropertyChanged for them by hand.
    /// </summary>
    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);
    public bool HasRows => Rows.Count > 0;
    [Reactive] public string SummaryText { get; set; } = string.Empty;
    [Reactive] public string Message { get; set; } = string.Empty;
    public bool HasMessage => !string.IsNullOrEmpty(Message);

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> AddCommand { get; }
    public ReactiveCommand<LoanRow, Unit> OpenCommand { get; }
    public ReactiveCommand<LoanRow, Unit> DeleteCommand { get; }
    public ReactiveCommand<Unit, Unit> PostDueCommand { get; }

    protected override Task OnLoadAsync() => LoadAsync();

    /// <summary>
    /// A page change only reslices the cached list.
    /// </summary>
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
            _all = await _loans.GetAllAsync();
            Slice();

            // Only Active loans are counted and summed; three active loans owing 1,000, 2,500 and
            // 500 give a count sentence for 3 and a total of 4,000.
            var active = _all.Where(l => l.Status == LoanStatus.Active).ToList();
            SummaryText = Plural.Sentence(active.Count, "LoansCountOne", "LoansCountMany") + " · "
                          + string.Format(LanguageLocalizer.Instance["LoansSummaryFormat"], Money.Format(active.Sum(l => l.Outstanding)));
        }
        catch (Exception ex)
        {
            // The exception message is used as a localization key and is shown both here and
            // through the base class's load error.
            ErrorMessage = LanguageLocalizer.Instance[ex.Message];
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
        // Raised after the try/catch so HasError updates whether the load cleared or set the
        // error.
        this.RaisePropertyChanged(nameof(HasError));
    }

    private void Slice()
    {
        var term = Search?.Trim() ?? string.Empty;

        // An empty or blank term keeps every loan. Otherwise a loan matches on label or bank name,
        // ignoring case in the current culture, and a null bank name counts as empty.
        var matching = term.Length == 0
            ? _all
            : _all.Where(l => l.Label.Contains(term, StringComparison.CurrentCultureIgnoreCase)
                              || (l.BankName ?? string.Empty).Contains(term, StringComparison.CurrentCultureIgnoreCase)).ToList();

        // If filtering leaves the current page past the end, page 1 is shown instead; a
        // PageSkipCount of 40 with 25 matches would otherwise show nothing.
        if (CurrentPage > 1 && PageSkipCount >= matching.Count)
            CurrentPage = 1;

        var pageSlice = matching.Skip(PageSkipCount).Take(PageSize).ToList();
        // Replacing the collection, rather than editing it, lets the [Reactive] setter notify the
        // view.
        Rows = new ObservableCollection<LoanRow>(pageSlice.Select(l => new LoanRow(l)));
        // Totals come from the filtered count, not from _all.
        UpdatePagingTotals(matching.Count, pageSlice.Count);
        this.RaisePropertyChanged(nameof(HasRows));
    }

    private async Task OpenAsync(LoanDto? loan)
    {
        // A null loan opens a new one; the list reloads once the editor returns.
        await LoanOpen.OpenAsync(loan);
        await LoadAsync();
    }

    private async Task PostDueAsync()
    {
        try
        {
            Message = string.Empty;
            // Posts what is due as of today, then reloads so outstanding amounts and the summary
            // include the postings.
            var run = await _loans.PostDueAsync(DateTime.Today, null);
            Message = Plural.Sentence(run.Posted, "LoanPostedOne", "LoanPostedMany")
                      + " : " + string.Format(LanguageLocalizer.Instance["LoanPostDueDoneFormat"], Money.Format(run.TotalPaid), Money.Format(run.TotalInterest));
            await LoadAsync();
        }
        catch (Exception ex)
        {
            ErrorMessage = LanguageLocalizer.Instance[ex.Message];
            this.RaisePropertyChanged(nameof(HasError));
        }
        // Raised outside the try so a cleared Message is still reported when posting fails.
        this.RaisePropertyChanged(nameof(HasMessage));
    }

    private async Task DeleteAsync(LoanRow? row)
    {
        // Without a row or a classic desktop lifetime there is no owner window for the dialog, so
        // nothing happens.
        if (row == null
            || Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
        {
            return;
        }

        // The first delegate runs on confirmation: it deletes by id and reloads, and a failure
        // sets ErrorMessage.
        var vm = new ConfirmationViewModel(
            async () =>
            {
                try
                {
                    await _loans.DeleteAsync(row.Id);
                    await LoadAsync();
                }
                catch (Exception ex)
                {
                    ErrorMessage = LanguageLocalizer.Instance[ex.Message];
                    this.RaisePropertyChanged(nameof(HasError));
                }
            },
            string.Format(LanguageLocalizer.Instance["LoanDeleteConfirmFormat"], row.Label),
            ConfirmationNature.Danger,
            null,
            () => Task.CompletedTask,
            null);

        var window = new ConfirmationWindow { DataContext = vm };
        // The dialog is modal and owned by the main window.
        await window.ShowDialog(desktop.MainWindow!);
    }
}
