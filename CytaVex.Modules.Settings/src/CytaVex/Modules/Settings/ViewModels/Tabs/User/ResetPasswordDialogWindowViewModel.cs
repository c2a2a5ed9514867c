using System;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Controls;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Users;
using CytaVex.Users.Dto;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.User;

/// <summary>
/// The dialog in which an administrator sets a new password for a user. The window is handed in
/// as the commands' parameter, so either command can close it.
/// </summary>
public class ResetPasswordDialogWindowViewModel : ViewModelBase
{
    private readonly IUserAppService _userAppService;

    public ResetPasswordDialogWindowViewModel(IUserAppService userAppService, UserDto user)
    {
        _userAppService = userAppService;
        User = user;
        ResetCommand = ReactiveCommand.CreateFromTask<Window>(async window => { await ResetAsync(window); });
        CloseCommand = ReactiveCommand.Create<Window>(window => window?.Close(null));
    }

    public UserDto User { get; }

    [Reactive] public string NewPassword { get; set; }

    [Reactive] public string ConfirmPassword { get; set; }

    public ReactiveCommand<Window, Unit> ResetCommand { get; }

    public ReactiveCommand<Window, Unit> CloseCommand { get; }

    /// <summary>
    /// Checks the two fields as the user editor does, then resets through the signed-in
    /// account; the window closes with this view model only when the reset succeeded.
    /// </summary>
    public async Task<bool> ResetAsync(Window window)
    {
        if (string.IsNullOrWhiteSpace(NewPassword))
        {
            DisplayError(LanguageLocalizer.Instance["PasswordIsRequired"]);
            return false;
        }

        if (NewPassword.Length > 128)
        {
            DisplayError(LanguageLocalizer.Instance["PasswordIsTooLong"]);
            return false;
        }

        if (NewPassword != ConfirmPassword)
        {
            DisplayError(LanguageLocalizer.Instance["PasswordsDoNotMatch"]);
            return false;
        }

        try
        {
            await _userAppService.ResetPasswordByUserId(ApplicationLocalDataProvider.LoginResult, User.Id, NewPassword);
        }
        catch (Exception ex)
        {
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
            return false;
        }

        window?.Close(this);
        return true;
    }
}
