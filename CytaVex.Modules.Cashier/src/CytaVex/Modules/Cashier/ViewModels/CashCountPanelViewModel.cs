/*
 * Runs a cash count panel: the user enters a counted amount for a date, the service reports the
 * expected cash, and the panel shows the difference, a short, over or exact verdict, and the count
 * history. Loading runs RefreshAsync and then LoadHistoryAsync, while SaveCommand stores the
 * count, clears the inputs and reloads the history. The computed properties have no notifications
 * of their own, so RaiseCashCountState re-announces them after amount changes, refreshes and
 * saves. Service errors are shown as CashCountError text instead of being thrown.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Cashiers;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Cashier.ViewModels;

/// <summary>
/// Formats one saved count record for the history list. The brush key is green when the difference
/// is zero, red when it is negative (short) and gold when it is positive (over).
/// </summary>
public sealed class CashCountHistoryRow
{
    private readonly CashCountRecordDto _dto;

    public CashCountHistoryRow(CashCountRecordDto dto)
    {
        _dto = dto;
    }

    public string DateText => _dto.Date.ToString("dd/MM/yyyy");
    public string CountedText => Money.Exact(_dto.Counted);
    public string ExpectedText => Money.Exact(_dto.Expected);
    public bool IsExact => _dto.Difference == 0;
    /// <summary>
    /// The two format sections give positive and negative differences an explicit sign, for example
    /// 12.5 becomes "+12.50" and -3 becomes "-3.00". Zero never reaches the format because IsExact
    /// handles it.
    /// </summary>
    public string DifferenceText => IsExact
        ? LanguageLocalizer.Instance["CashIsExact"]
        : _dto.Difference.ToString("+#,##0.00;-#,##0.00");
    public string DifferenceBrushKey => IsExact ? "GreenBrush" : (_dto.Difference < 0 ? "RedBrush" : "GoldBrush");
    public string Note => _dto.Note;
    public bool HasNote => !string.IsNullOrWhiteSpace(_dto.Note);
}

public class CashCountPanelViewModel : LazyLoadedViewModelBase
{
    private readonly ICashPositionService _cashPosition;

    public CashCountPanelViewModel(ICashPositionService cashPosition)
    {
        CashCountDate = DateTime.Today;
        CashCountNote = string.Empty;
        CashCountError = string.Empty;
        CashCountHistory = new ObservableCollection<CashCountHistoryRow>();
        _cashPosition = cashPosition;

        RefreshCommand = ReactiveCommand.CreateFromTask(RefreshAsync);
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CloseCommand = ReactiveCommand.Create(Close);

        // Typing an amount only recomputes local properties. The expected amount is not fetched
        // again until RefreshCommand runs.
        _ = this.WhenAnyValue(x => x.CountedAmount)
            .Subscribe((System.Action<decimal?>)(counted => this.RaiseCashCountState()));

        BeginLoading();
    }

    #region Properties

    [Reactive] public DateTime CashCountDate { get; set; }
    [Reactive] public decimal? CountedAmount { get; set; }
    [Reactive] public string CashCountNote { get; set; }
    [Reactive] public decimal ExpectedCashAmount { get; set; }
    [Reactive] public string CashCountError { get; set; }
    public bool DidSave { get; private set; }

    public bool HasCashCountError => !string.IsNullOrEmpty(CashCountError);

    /// <summary>
    /// An empty amount counts as 0 here, so CashDifference then equals minus the expected amount.
    /// HasCashDifference and CashVerdict check HasValue first, so that value stays hidden. Example:
    /// counted 95 and expected 100 give -5 and the CashShort verdict.
    /// </summary>
    public decimal CashDifference => CountedAmount.GetValueOrDefault() - ExpectedCashAmount;
    public bool HasCashDifference => CountedAmount.HasValue && CashDifference != 0;
    public string CashDifferenceText => Money.Exact(CashDifference);
    public string ExpectedCashText => Money.Exact(ExpectedCashAmount);

    public string CashVerdict =>
        CountedAmount.HasValue
            ? CashDifference == 0
                ? LanguageLocalizer.Instance["CashIsExact"]
                : CashDifference < 0 ? LanguageLocalizer.Instance["CashShort"] : LanguageLocalizer.Instance["CashOver"]
            : string.Empty;

    [Reactive] public ObservableCollection<CashCountHistoryRow> CashCountHistory { get; set; }
    [Reactive] public bool HasCashCountHistory { get; set; }

    #endregion

    #region Commands

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    #endregion

    #region Methods

    /// <summary>
    /// Each step catches its own errors, so a failed refresh does not stop the history load.
    /// However, a history error replaces the refresh error message.
    /// </summary>
    protected override async Task OnLoadAsync()
    {
        await RefreshAsync();
        await LoadHistoryAsync();
    }

    private async Task LoadHistoryAsync()
    {
        try
        {
            var history = await _cashPosition.GetCountHistoryAsync(12);
            CashCountHistory = new ObservableCollection<CashCountHistoryRow>(
                history.Select(h => new CashCountHistoryRow(h)));
            HasCashCountHistory = CashCountHistory.Count > 0;
        }
        catch (Exception ex)
        {
            CashCountError = ex.Message;
        }
    }

    private async Task RefreshAsync()
    {
        try
        {
            // The current counted amount is sent, or 0 when it is empty, and only Expected is read
            // from the result.
            var dto = await _cashPosition.CountAsync(CashCountDate, CountedAmount.GetValueOrDefault());
            ExpectedCashAmount = dto.Expected;
            CashCountError = string.Empty;
        }
        catch (Exception ex)
        {
            CashCountError = ex.Message;
        }
        finally
        {
            this.RaiseCashCountState();
        }
    }

    private async Task SaveAsync()
    {
        CashCountError = string.Empty;
        // Without a counted amount nothing is saved, and the localized CountedAmount text is shown
        // as the error.
        if (CountedAmount is not { } counted)
        {
            CashCountError = LanguageLocalizer.Instance["CountedAmount"];
            this.RaiseCashCountState();
            return;
        }

        try
        {
            await _cashPosition.SaveCountAsync(CashCountDate, counted, CashCountNote);
            // Once set, DidSave is never reset, so Close returns this instance even if a later
            // save fails.
            DidSave = true;
            // Clearing the amount fires the CountedAmount subscription. ExpectedCashAmount is kept
            // and not fetched again.
            CountedAmount = null;
            CashCountNote = string.Empty;
            // LoadHistoryAsync catches its own exceptions, so a history failure sets the error
            // text but leaves DidSave true.
            await LoadHistoryAsync();
        }
        catch (Exception ex)
        {
            CashCountError = ex.Message;
        }
        finally
        {
            this.RaiseCashCountState();
        }
    }

    private void Close()
    {
        // Passing this instance instead of null tells the sliding content service that a count was
        // saved.
        if (DidSave)
            SlidingContentService.Instance.CloseSlidingContent<CashCountPanelViewModel>(this);
        else
            SlidingContentService.Instance.CloseSlidingContent<CashCountPanelViewModel>(null);
    }

    private void RaiseCashCountState()
    {
        this.RaisePropertyChanged(nameof(HasCashCountError));
        this.RaisePropertyChanged(nameof(CashDifference));
        this.RaisePropertyChanged(nameof(HasCashDifference));
        this.RaisePropertyChanged(nameof(CashDifferenceText));
        this.RaisePropertyChanged(nameof(ExpectedCashText));
        this.RaisePropertyChanged(nameof(CashVerdict));
        this.RaisePropertyChanged("CanSaveCashCount");
    }

    #endregion
}
