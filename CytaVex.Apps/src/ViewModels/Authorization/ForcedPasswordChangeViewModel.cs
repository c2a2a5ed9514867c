/*
 * Runs a dialog that replaces a user's current password on first use. The constructor copies the
 * user id, name and current password from the context and binds ChangeCommand to ChangeAsync,
 * which the view calls with the dialog window. ChangeAsync checks that both entries match and pass
 * the password policy, then asks the user service to store the new password. On success it sets
 * Succeeded and closes the window; otherwise it shows an error through Fail.
 */
namespace CytaVex.Apps.ViewModels.Authorization;

using System;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Users;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

/// <summary>
/// Required password change on first use: the user enters a new password
/// twice, it is validated against the password policy and then stored in
/// place of the current temporary password.
/// </summary>
public class ForcedPasswordChangeViewModel : ViewModelBase
{
    private readonly IUserAppService _users;

    public ForcedPasswordChangeViewModel(IUserAppService users, ForcedPasswordChangeContext context)
    {
        _users = users;

        UserId = context.UserId;
        UserName = context.UserName;
        CurrentPassword = context.CurrentPassword;

        ChangeCommand = ReactiveCommand.CreateFromTask<Avalonia.Controls.Window>(ChangeAsync);
    }

    public long UserId { get; }

    public string UserName { get; }

    /// <summary>
    /// Private, so the view never sees it; it is only passed to the service to authorize the
    /// change.
    /// </summary>
    private string CurrentPassword { get; }

    [Reactive]
    public string NewPassword { get; set; } = string.Empty;

    [Reactive]
    public string ConfirmPassword { get; set; } = string.Empty;

    [Reactive]
    public string Error { get; set; } = string.Empty;

    /// <summary>
    /// Computed, not reactive, so every write to Error is followed by a manual RaisePropertyChanged
    /// for this property.
    /// </summary>
    public bool HasError => !string.IsNullOrEmpty(Error);

    /// <summary>True once the password has actually been changed.</summary>
    public bool Succeeded { get; private set; }

    public ReactiveCommand<Avalonia.Controls.Window, Unit> ChangeCommand { get; }

    private async Task ChangeAsync(Avalonia.Controls.Window dialog)
    {
        // Clears any message from an earlier attempt before validating again.
        Error = string.Empty;
        this.RaisePropertyChanged(nameof(HasError));

        if (NewPassword != ConfirmPassword)
        {
            Fail("PasswordsDoNotMatch");

            return;
        }

        var verdict = PasswordPolicy.Check(NewPassword, UserName, false);

        if (verdict != PasswordVerdict.Ok)
        {
            Fail(PasswordPolicy.MessageKey(verdict));

            return;
        }

        try
        {
            await _users.ChangePasswordOnFirstUseAsync(UserId, CurrentPassword, NewPassword);

            // Set before closing, so code that reads it after the window closes sees true.
            Succeeded = true;
            dialog.Close();
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "First-use password change for {User}", UserName);

            Fail(exception.Message);
        }
    }

    private void Fail(string key)
    {
        // The argument is used as a localizer key, both for the fixed keys and for exception
        // messages.
        Error = LanguageLocalizer.Instance[key];
        this.RaisePropertyChanged(nameof(HasError));
    }
}
