using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Treasury;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Accounting.ViewModels.Treasury;

/// <summary>
/// Form behind "Remboursement anticipé": the user picks the partial amount,
/// the repayment date and — when the credit's contractual depth is
/// unrecorded — the effect the repayment has on the loan. When the depth is
/// set, the effect is settled and only displayed.
/// </summary>
public partial class RepayLoanEarlyViewModel : ViewModelBase
{
    private readonly ILoanService _loans;
    private readonly LoanDto _loan;

    public RepayLoanEarlyViewModel(ILoanService loans, RepayLoanEarlyContext context)
    {
        _loans = loans;
        _loan = context.Loan;
        Date = DateTime.Today;

        RepaymentEffects =
        [
            new RepaymentEffectOption(LoanEarlyRepaymentEffect.ReduceInstalment,
                LanguageLocalizer.Instance["LoanRepaymentEffect_ReduceInstalment"]),
            new RepaymentEffectOption(LoanEarlyRepaymentEffect.ReduceTerm,
                LanguageLocalizer.Instance["LoanRepaymentEffect_ReduceTerm"])
        ];
        // The effect is chosen by the user only when the loan has no recorded one; otherwise the
        // recorded effect is shown and sent as null on save.
        MustChooseEffect = _loan.EarlyRepaymentEffect is null;
        // Preselects the recorded effect, or reduce-instalment when none is recorded, so
        // SelectedEffect is never null; First throws if the list lacks the matching option.
        SelectedEffect = RepaymentEffects.First(option =>
            option.Effect == (_loan.EarlyRepaymentEffect ?? LoanEarlyRepaymentEffect.ReduceInstalment));
        // Empty when the user must choose, so the settled line shows nothing while the choice is
        // offered.
        SettledEffectText = _loan.EarlyRepaymentEffect is null
            ? string.Empty
            : string.Format(LanguageLocalizer.Instance["LoanRepaymentEffectSettledFormat"],
                SelectedEffect.Name);

        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CloseCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<RepayLoanEarlyViewModel>(null));

        // CanSave is not reactive itself, so a change to Amount or Date must raise its change
        // notice for the save binding to refresh.
        this.WhenAnyValue(x => x.Amount, x => x.Date).Subscribe(_ =>
            this.RaisePropertyChanged(nameof(CanSave)));
    }

    /// <summary>Header line: the credit's label.</summary>
    public string LoanLabel => _loan.Label;

    /// <summary>Header line: the capital still owed.</summary>
    public string OutstandingText =>
        string.Format(LanguageLocalizer.Instance["LoanRepaymentOutstandingFormat"],
            Money.Format(_loan.Outstanding));

    /// <summary>The partial repayment amount.</summary>
    [Reactive]
    public decimal Amount { get; set; }

    /// <summary>The repayment date.</summary>
    [Reactive]
    public DateTime? Date { get; set; }

    /// <summary>The two effect choices, in display order.</summary>
    public List<RepaymentEffectOption> RepaymentEffects { get; }

    /// <summary>The chosen effect — used only when the depth is unrecorded.</summary>
    [Reactive]
    public RepaymentEffectOption SelectedEffect { get; set; }

    /// <summary>
    /// True when the credit's contractual depth is unrecorded, so the user
    /// must choose the effect.
    /// </summary>
    public bool MustChooseEffect { get; }

    /// <summary>
    /// The settled effect to display when the depth is recorded;
    /// empty when the user will be asked to choose.
    /// </summary>
    public string SettledEffectText { get; }

    /// <summary>Inline error message.</summary>
    [Reactive]
    public string Error { get; set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    private async Task SaveAsync()
    {
        // Guards against a save invoked while the form is incomplete; the pattern also unwraps the
        // nullable date for the service call.
        if (!CanSave || Date is not { } date)
        {
            return;
        }

        try
        {
            // Clears the previous message before retrying so a stale error does not stay on screen
            // after a later success.
            Error = string.Empty;
            // Passes the effect only when the user chose it; null leaves the loan's recorded
            // effect in force.
            await _loans.RepayEarlyAsync(_loan.Id, date, Amount,
                MustChooseEffect ? SelectedEffect.Effect : null);
            // Closing with this view model as result, rather than null as Cancel does, lets the
            // caller tell a completed repayment from a dismissal.
            SlidingContentService.Instance.CloseSlidingContent<RepayLoanEarlyViewModel>(this);
        }
        catch (Exception exception)
        {
            // The exception message is used as a localization key, so service errors are expected
            // to carry a key rather than display text.
            Error = LanguageLocalizer.Instance[exception.Message];
        }
    }
}

/// <summary>
/// One line of the treasury dashboard's balances: an account or an
/// envelope, with the below-threshold and inactive flags the list styles.
/// </summary>
public sealed class TreasuryBalanceRow
{
    public TreasuryBalanceRow(TreasuryBalanceDto dto)
    {
        Label = dto.Label;
        BalanceText = Money.Format(dto.Balance);
        IsBelowThreshold = dto.IsBelowThreshold;
        // Inverted so the list can style the exception case directly.
        IsInactive = !dto.IsActive;
    }

    public string Label { get; }
    public string BalanceText { get; }
    public bool IsBelowThreshold { get; }
    public bool IsInactive { get; }
}

/// <summary>
/// One line of the bank accounts list: caption details, the
/// default-usage flags and the low-balance threshold.
/// </summary>
public sealed class BankAccountRow
{
    public BankAccountRow(BankAccountDto dto)
    {
        Dto = dto;
        Label = dto.Label;
        // Blank or missing bank name, agency and RIB are dropped, so the separator never appears
        // doubled or at an end; with all three blank the text is empty.
        DetailText = string.Join(" — ",
            new[] { dto.BankName, dto.Agency, dto.Rib }.Where(part =>
                !string.IsNullOrWhiteSpace(part)));
        AccountingCode = dto.AccountingCode;
        IsActive = dto.IsActive;
        IsDefaultForCheques = dto.IsDefaultForCheques;
        IsDefaultForTransfers = dto.IsDefaultForTransfers;
        // No threshold gives empty text rather than a formatted zero.
        ThresholdText = dto.LowBalanceThreshold is { } threshold
            ? string.Format(LanguageLocalizer.Instance["TreasuryThresholdFormat"], Money.Format(threshold))
            : string.Empty;
    }

    public BankAccountDto Dto { get; }
    public string Label { get; }
    public string DetailText { get; }
    public string AccountingCode { get; }
    public bool IsActive { get; }
    public bool IsDefaultForCheques { get; }
    public bool IsDefaultForTransfers { get; }
    public string ThresholdText { get; }
}

/// <summary>
/// One line of the internal transfers list: the two legs in one row, with
/// the cancelled mark the list styles.
/// </summary>
public sealed class TransferRow
{
    public TransferRow(InternalTransferDto dto)
    {
        Dto = dto;
        Number = dto.Number;
        DateText = CytaVex.Formatting.FrenchTypography.ShortDate(dto.Date);
        // Both legs shown as one "from → to" line, source first.
        RouteText = dto.FromLabel + " → " + dto.ToLabel;
        AmountText = Money.Format(dto.Amount);
        Note = dto.Note;
        IsCancelled = dto.IsCancelled;
    }

    public InternalTransferDto Dto { get; }
    public string Number { get; }
    public string DateText { get; }
    public string RouteText { get; }
    public string AmountText { get; }
    public string Note { get; }
    public bool IsCancelled { get; }
}
