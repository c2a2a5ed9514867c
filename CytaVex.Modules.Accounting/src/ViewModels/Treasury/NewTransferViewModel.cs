/*
 * Panel that moves money between two bank accounts. The constructor starts loading the account
 * list in the background. SaveAsync checks the required fields, then sends one transfer request to
 * the treasury service and closes the panel with itself as result. Cancel closes it with null.
 * Load and save failures appear in EditorError.
 */
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Treasury;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Accounting.ViewModels.Treasury;

/// <summary>The panel of an internal transfer between two bank accounts.</summary>
public class NewTransferViewModel : ViewModelBase
{
    private readonly ITreasuryService _treasury;

    public NewTransferViewModel(ITreasuryService treasury)
    {
        _treasury = treasury;
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CancelCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<NewTransferViewModel>(null));
        // The account list loads without awaiting; a failure shows its raw message.
        _ = LoadAsync();
    }

    [Reactive] public List<BankAccountDto> Accounts { get; set; } = [];
    [Reactive] public BankAccountDto? From { get; set; }
    [Reactive] public BankAccountDto? To { get; set; }
    [Reactive] public decimal? Amount { get; set; }
    [Reactive] public DateTime? Date { get; set; } = DateTime.Today;
    [Reactive] public string Note { get; set; } = string.Empty;
    [Reactive] public string EditorError { get; set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    private async Task LoadAsync()
    {
        try { Accounts = await _treasury.GetAccountsAsync(); }
        catch (Exception ex) { EditorError = ex.Message; }
    }

    /// <summary>Both accounts and an amount are required; the service refuses the rest.</summary>
    public async Task SaveAsync()
    {
        // A missing account or an amount of zero or less stops the save with a localized message
        // before any service call.
        if (From is null || To is null || Amount is not > 0)
        {
            EditorError = LanguageLocalizer.Instance["RequiredFields"];
            return;
        }
        try
        {
            await _treasury.TransferAsync(new CreateTransferDto
            {
                FromBankAccountId = From.Id,
                ToBankAccountId = To.Id,
                Amount = Amount.Value,
                Date = Date ?? DateTime.Today,
                Note = Note
            });
            // The panel closes only after the transfer succeeded.
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception ex)
        {
            // The service's message is used as a localization key.
            EditorError = LanguageLocalizer.Instance[ex.Message];
        }
    }
}
