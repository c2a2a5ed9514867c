using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Formatting;
using CytaVex.Treasury;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Accounting.ViewModels.Treasury;

/// <summary>Create or edit a loan with a live instalment-table preview.</summary>
/// <remarks>
/// Typing a rate, the deferral or the duration redraws the table, and the borrower can see what they are
/// taking on before anything is committed. Once the disbursement is posted the terms are frozen and only
/// the schedule remains, so the form offers only what still means something.
/// </remarks>
public class AddEditLoanViewModel : LazyLoadedViewModelBase
{
    private readonly ILoanService _loans;
    private readonly ITreasuryService _treasury;

    private LoanDto? _edit;

    public AddEditLoanViewModel(ILoanService loans, ITreasuryService treasury, LoanEditorContext? context = null)
    {
        _loans = loans;
        _treasury = treasury;
        _edit = context?.Edit;

        DeferralKinds =
        [
            new DeferralKindOption(LoanDeferralKind.InterestOnly, LanguageLocalizer.Instance["LoanDeferral_InterestOnly"]),
            new DeferralKindOption(LoanDeferralKind.Total,        LanguageLocalizer.Instance["LoanDeferral_Total"]),
        ];
        // Defaults to the first option so Build and RebuildPreview can always read
        // SelectedDeferralKind.Kind. That is why the property is declared null! and never set to
        // null.
        SelectedDeferralKind = DeferralKinds[0];

        if (_edit is not null)
        {
            Label = _edit.Label;
            BankName = _edit.BankName ?? string.Empty;
            Principal = _edit.Principal;
            AnnualRatePercent = _edit.AnnualRatePercent;
            DurationMonths = _edit.DurationMonths;
            DeferralMonths = _edit.DeferralMonths;
            // First throws if the stored kind has no matching option, so every LoanDeferralKind a
            // loan can carry must be listed above.
            SelectedDeferralKind = DeferralKinds.First(k => k.Kind == _edit.DeferralKind);
            StartDate = _edit.StartDate;
            Guarantees = _edit.Guarantees ?? string.Empty;
            Notes = _edit.Notes ?? string.Empty;
            IsDisbursed = _edit.IsDisbursed;
        }

        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        PostDisbursementCommand = ReactiveCommand.CreateFromTask(PostDisbursementAsync);
        CancelCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AddEditLoanViewModel>(null));

        // Any term change redraws the preview. Skip(1) drops the value WhenAnyValue emits on
        // subscription, because OnLoadAsync builds the first table itself. Throttle waits for 150
        // ms of quiet so typing a figure redraws once, not once per keystroke. It fires on a pool
        // thread, so ObserveOn brings RebuildPreview back to the UI thread that owns Schedule.
        this.WhenAnyValue(x => x.Principal, x => x.AnnualRatePercent, x => x.DurationMonths,
                x => x.DeferralMonths, x => x.SelectedDeferralKind, x => x.StartDate)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => RebuildPreview());

        // CanSave is computed, not reactive, so it has to be raised here whenever one of its three
        // inputs changes. The first emission on subscription publishes its initial state.
        this.WhenAnyValue(x => x.Label, x => x.Principal, x => x.DurationMonths)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(CanSave)));

        BeginLoading();
    }

    /// <summary>Editor caption, tracking the culture.</summary>
    public string EditorTitle => LanguageLocalizer.Instance[_edit is null ? "AddLoan" : "EditLoan"];

    /// <summary>True when editing an existing loan rather than creating one.</summary>
    public bool IsEdit => _edit is not null;

    [Reactive] public string Label { get; set; } = string.Empty;
    [Reactive] public string BankName { get; set; } = string.Empty;

    /// <summary>Accounts to offer to credit with the disbursement.</summary>
    [Reactive] public List<BankAccountDto> BankAccounts { get; set; } = new();
    [Reactive] public BankAccountDto? SelectedBankAccount { get; set; }

    [Reactive] public decimal Principal { get; set; }
    [Reactive] public decimal AnnualRatePercent { get; set; } = 6m;
    [Reactive] public int DurationMonths { get; set; } = 60;
    [Reactive] public int DeferralMonths { get; set; }

    /// <summary>The deferral options, labelled.</summary>
    public List<DeferralKindOption> DeferralKinds { get; }
    [Reactive] public DeferralKindOption SelectedDeferralKind { get; set; } = null!;

    [Reactive] public DateTime? StartDate { get; set; } = DateTime.Today;
    [Reactive] public string Guarantees { get; set; } = string.Empty;
    [Reactive] public string Notes { get; set; } = string.Empty;

    /// <summary>True once the disbursement is on the books, which fixes the terms.</summary>
    [Reactive] public bool IsDisbursed { get; private set; }

    /// <summary>False once the disbursement is posted.</summary>
    public bool CanEditTerms => !IsDisbursed;

    /// <summary>The amortization table, either projected (not yet disbursed) or the recorded one.</summary>
    public ObservableCollection<LoanScheduleRow> Schedule { get; } = new();

    /// <summary>True when there is a table to show.</summary>
    public bool HasSchedule => Schedule.Count > 0;

    /// <summary>Summary of the table's totals, in words.</summary>
    [Reactive] public string TotalsText { get; private set; } = string.Empty;

    /// <summary>Confirmation message, eg once the disbursement is posted.</summary>
    [Reactive] public string Message { get; set; } = string.Empty;
    public bool HasMessage => !string.IsNullOrEmpty(Message);

    /// <summary>Validation or save error, shown above the form.</summary>
    [Reactive] public string EditorError { get; set; } = string.Empty;
    public bool HasError => !string.IsNullOrEmpty(EditorError);

    /// <summary>True when there is enough to save.</summary>
    public bool CanSave => !string.IsNullOrWhiteSpace(Label) && Principal > 0 && DurationMonths > 0;

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SaveCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> PostDisbursementCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CancelCommand { get; }

    /// <inheritdoc />
    protected override async Task OnLoadAsync()
    {
        BankAccounts = await _treasury.GetAccountsAsync(false);
        // With no loan being edited, _edit?.BankAccountId is null and no account matches, so a new
        // loan starts with no account selected.
        SelectedBankAccount = BankAccounts.FirstOrDefault(b => b.Id == _edit?.BankAccountId);

        // An existing loan shows its recorded schedule from the service. A new one shows a table
        // computed locally from the default terms.
        if (_edit is not null)
            await LoadScheduleAsync();
        else
            RebuildPreview();
    }

    private async Task LoadScheduleAsync() => Fill(await _loans.GetScheduleAsync(_edit!.Id));

    /// <summary>Redraw the projected table from the current terms. Not persisted until saved.</summary>
    private void RebuildPreview()
    {
        // A zero principal or duration, or a missing start date, gives an empty table rather than
        // calling the calculator. HasSchedule then goes false and TotalsText goes blank.
        if (Principal <= 0 || DurationMonths <= 0 || StartDate is not { } start)
        {
            Fill(Array.Empty<LoanScheduleRowDto>());
            return;
        }

        IReadOnlyList<LoanInstalment> rows = LoanAmortization.Compute(
            Principal, AnnualRatePercent, DurationMonths, DeferralMonths, SelectedDeferralKind.Kind, start);

        Fill(rows.Select(i => new LoanScheduleRowDto
        {
            Number = i.Number,
            Date = i.Date,
            OpeningBalance = i.OpeningBalance,
            Interest = i.Interest,
            Principal = i.Principal,
            Total = i.Total,
            ClosingBalance = i.ClosingBalance,
            IsDeferral = i.IsDeferral
        }).ToList());
    }

    private void Fill(IReadOnlyList<LoanScheduleRowDto> rows)
    {
        // The collection is cleared and refilled rather than replaced, because Schedule is
        // get-only and the view stays bound to this one instance.
        Schedule.Clear();
        foreach (LoanScheduleRowDto row in rows)
            Schedule.Add(new LoanScheduleRow(row));

        // The totals sum the Interest and Total columns over every row, deferral rows included.
        // For example, two rows with interest 10 and 12 show 22 as total interest.
        TotalsText = rows.Count == 0
            ? string.Empty
            : string.Format(LanguageLocalizer.Instance["LoanTotalsFormat"],
                Money.Format(rows.Sum(r => r.Interest)), Money.Format(rows.Sum(r => r.Total)));

        // HasSchedule reads Schedule.Count, which Fody does not track, so it is raised by hand
        // after each refill.
        this.RaisePropertyChanged(nameof(HasSchedule));
    }

    /// <summary>Assemble the DTO being edited. A brand-new loan starts Draft; an existing one keeps its status.</summary>
    private LoanDto Build() => new()
    {
        Id = _edit?.Id ?? Guid.Empty,
        Label = Label,
        BankName = BankName,
        BankAccountId = SelectedBankAccount?.Id,
        Principal = Principal,
        AnnualRatePercent = AnnualRatePercent,
        DurationMonths = DurationMonths,
        DeferralMonths = DeferralMonths,
        DeferralKind = SelectedDeferralKind.Kind,
        StartDate = StartDate ?? DateTime.Today,
        Guarantees = Guarantees,
        Notes = Notes,
        Status = _edit?.Status ?? LoanStatus.Draft
    };

    private async Task SaveAsync()
    {
        try
        {
            ClearStatus();
            // The returned DTO replaces _edit, so a new loan gets its Id here. Later saves then
            // update that loan instead of creating another.
            _edit = await _loans.SaveAsync(Build());
            IsDisbursed = _edit.IsDisbursed;
            // IsEdit and CanEditTerms are computed from _edit and IsDisbursed, so their changes
            // must be raised explicitly.
            this.RaisePropertyChanged(nameof(IsEdit));
            this.RaisePropertyChanged(nameof(CanEditTerms));
            SlidingContentService.Instance.CloseSlidingContent<AddEditLoanViewModel>(this);
        }
        catch (Exception ex) { Fail(ex); }
    }

    /// <summary>Save the loan if needed, then put its disbursement on the books.</summary>
    private async Task PostDisbursementAsync()
    {
        try
        {
            ClearStatus();
            // An unsaved loan is saved first because the disbursement is posted against _edit.Id.
            // If that save throws, nothing is posted.
            if (_edit is null)
                _edit = await _loans.SaveAsync(Build());

            await _loans.PostDisbursementAsync(_edit.Id);
            // This locks the terms in the form. The schedule is then reloaded from the service so
            // the table shows the recorded figures, not the preview.
            IsDisbursed = true;
            this.RaisePropertyChanged(nameof(IsEdit));
            this.RaisePropertyChanged(nameof(CanEditTerms));
            Message = LanguageLocalizer.Instance["LoanDisbursementPosted"];
            await LoadScheduleAsync();
        }
        catch (Exception ex) { Fail(ex); }
        // This runs on both the success and the failure path. The catch block does not return, so
        // HasMessage is refreshed either way.
        this.RaisePropertyChanged(nameof(HasMessage));
    }

    private void ClearStatus()
    {
        EditorError = string.Empty;
        Message = string.Empty;
        this.RaisePropertyChanged(nameof(HasError));
        this.RaisePropertyChanged(nameof(HasMessage));
    }

    private void Fail(Exception exception)
    {
        // The exception message is used as a localization key, so service errors are expected to
        // carry resource keys rather than text.
        EditorError = LanguageLocalizer.Instance[exception.Message];
        this.RaisePropertyChanged(nameof(HasError));
    }
}

/// <summary>A loan's visible money movement: disbursement, repayments, early repayments.</summary>
public sealed class LoanMovementRow
{
    public LoanMovementRow(DateTime date, string nature, decimal amount)
    {
        // This is a display-only row. Date and amount are formatted once when the row is built and
        // are not recomputed afterwards.
        DateText = FrenchTypography.ShortDate(date);
        Nature = nature;
        AmountText = Money.Format(amount);
    }

    public string DateText { get; }
    public string Nature { get; }
    public string AmountText { get; }
}
