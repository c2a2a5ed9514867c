/*
 * Collects a code, a name and a type for a new chart account, checks the two text fields, creates
 * the account through the account service and closes its sliding panel. Any failure stays on the
 * panel as EditorError.
 */
using System.Reactive;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>The panel that adds an account to the chart: code, name and type.</summary>
public class AddAccountViewModel : ViewModelBase
{
    private readonly IAccountAppService _accounts;

    public AddAccountViewModel(IAccountAppService accounts)
    {
        _accounts = accounts;
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        // Cancel closes the panel with no result, while a successful save closes it with this view
        // model.
        CancelCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<AddAccountViewModel>(null));
    }

    [Reactive] public string Code { get; set; } = string.Empty;
    [Reactive] public string Name { get; set; } = string.Empty;
    [Reactive] public AccountType Type { get; set; } = AccountType.Asset;
    [Reactive] public string EditorError { get; set; } = string.Empty;
    /// <summary>
    /// Every value of the enum is offered, in declaration order.
    /// </summary>
    public IReadOnlyList<AccountType> Types { get; } = Enum.GetValues<AccountType>();

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    /// <summary>Code and name are required; the created account closes the panel.</summary>
    public async Task SaveAsync()
    {
        // Whitespace-only text counts as empty, so "  " is refused before any service call.
        if (string.IsNullOrWhiteSpace(Code) || string.IsNullOrWhiteSpace(Name))
        {
            EditorError = LanguageLocalizer.Instance["RequiredFields"];
            return;
        }
        try
        {
            // Code and name are stored trimmed: " 401 " becomes "401".
            await _accounts.CreateAccountAsync(new Account { Code = Code.Trim(), Name = Name.Trim(), Type = Type });
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception ex)
        {
            // The panel stays open and shows the exception's message, so the user can correct the
            // fields and save again.
            EditorError = ex.Message;
        }
    }
}
