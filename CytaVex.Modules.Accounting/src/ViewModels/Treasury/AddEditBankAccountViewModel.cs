/*
 * Drives a form that creates or edits a bank account. The constructor pre-fills fields from the
 * context's Edit account when one is present; otherwise fields start blank and the initial balance
 * date is today. SaveAsync checks CanSave, parses both amount texts through TryReadAmount, sends
 * one SaveBankAccountDto to the treasury service, then closes the sliding panel. HasError and
 * CanSave are computed, so their change notifications are raised by hand after Error or Label
 * changes.
 */
using System;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Treasury;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Accounting.ViewModels.Treasury;

public class AddEditBankAccountViewModel : ViewModelBase
{
    private readonly ITreasuryService _treasury;
    private readonly BankAccountEditorContext _context;

    [Reactive] public string Label { get; set; } = string.Empty;
    [Reactive] public string BankName { get; set; } = string.Empty;
    [Reactive] public string Agency { get; set; } = string.Empty;
    [Reactive] public string Rib { get; set; } = string.Empty;
    [Reactive] public string InitialBalanceText { get; set; } = string.Empty;
    [Reactive] public DateTime? InitialBalanceDate { get; set; } = DateTime.Today;
    [Reactive] public string ThresholdText { get; set; } = string.Empty;
    [Reactive] public bool IsDefaultForCheques { get; set; }
    [Reactive] public bool IsDefaultForTransfers { get; set; }
    [Reactive] public string? Error { get; set; } = string.Empty;

    public AddEditBankAccountViewModel(ITreasuryService treasury, BankAccountEditorContext context)
    {
        _treasury = treasury;
        _context = context;

        // In edit mode the initial balance text and date are not copied, so they keep their
        // defaults (empty and today).
        if (context.Edit is { } a)
        {
            Label = a.Label;
            BankName = a.BankName ?? string.Empty;
            Agency = a.Agency ?? string.Empty;
            Rib = a.Rib ?? string.Empty;
            // The "0.##" format keeps up to two decimals, so 1500.50 shows as "1500.5" and a null
            // threshold shows as empty.
            ThresholdText = a.LowBalanceThreshold?.ToString("0.##") ?? string.Empty;
            IsDefaultForCheques = a.IsDefaultForCheques;
            IsDefaultForTransfers = a.IsDefaultForTransfers;
        }

        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        // Cancel closes with null, while a successful save closes with this view model.
        CancelCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AddEditBankAccountViewModel>(null));

        // CanSave reads Label but raises no notification of its own, so each Label change
        // re-raises it for bindings.
        this.WhenAnyValue(x => x.Label).Subscribe(_ => this.RaisePropertyChanged(nameof(CanSave)));
    }

    public string EditorTitle => LanguageLocalizer.Instance[_context.Edit is null ? "BankAccountNew" : "BankAccountEdit"];
    public bool IsNew => _context.Edit is null;
    public bool HasError => !string.IsNullOrEmpty(Error);
    public bool CanSave => !string.IsNullOrWhiteSpace(Label);

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SaveCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CancelCommand { get; }

    private async Task SaveAsync()
    {
        if (!CanSave) return;
        Error = string.Empty;
        this.RaisePropertyChanged(nameof(HasError));
        // Because of the short-circuit, an unreadable initial balance stops the threshold from
        // being read, so only the first error is shown.
        if (!TryReadAmount(InitialBalanceText, "BankAccountInitialBalance", out var initialBalance)
            || !TryReadAmount(ThresholdText, "BankAccountThreshold", out var threshold))
            return;
        try
        {
            await _treasury.SaveAsync(new SaveBankAccountDto
            {
                Id = _context.Edit?.Id ?? Guid.Empty,
                RowVersion = _context.Edit?.RowVersion,
                Label = Label.Trim(),
                BankName = BankName,
                Agency = Agency,
                Rib = Rib,
                InitialBalance = initialBalance,
                InitialBalanceDate = InitialBalanceDate,
                LowBalanceThreshold = threshold,
                IsDefaultForCheques = IsDefaultForCheques,
                IsDefaultForTransfers = IsDefaultForTransfers
            });
            SlidingContentService.Instance.CloseSlidingContent<AddEditBankAccountViewModel>(this);
        }
        catch (Exception ex) { Error = LanguageLocalizer.Instance[ex.Message]; this.RaisePropertyChanged(nameof(HasError)); }
    }

    /// <summary>
    /// Sets value from the read result even on failure and returns true only when it is usable.
    /// Otherwise Error gets the negative-amount format when the status is HadSign and the
    /// unreadable format in all other cases, filled with the localized field name and the trimmed
    /// raw text.
    /// </summary>
    private bool TryReadAmount(string? text, string labelKey, out decimal? value)
    {
        var read = AmountEntry.Read(text);
        value = read.Value;
        if (read.IsUsable)
            return true;

        Error = string.Format(
            LanguageLocalizer.Instance[read.Status == AmountEntryStatus.HadSign ? "AmountFieldNegativeFormat" : "AmountFieldUnreadableFormat"],
            LanguageLocalizer.Instance[labelKey],
            text?.Trim());
        this.RaisePropertyChanged(nameof(HasError));
        return false;
    }
}
