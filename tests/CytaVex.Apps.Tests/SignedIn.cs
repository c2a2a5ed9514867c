/*
 * Brings the seeded administrator through first use: a login that reports a required password
 * change, the forced change through its view model, a login through the login page's command, then
 * the master page's view model. The result is cached in a static field, so every later caller gets
 * the same instance and the steps run only once.
 */
using Avalonia.Controls;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.ViewModels.Authorization;
using CytaVex.Apps.ViewModels.Home;
using CytaVex.Authorization;
using CytaVex.Domain;
using System.Reactive.Linq;

namespace CytaVex.Apps.Tests;

/// <summary>
/// The seeded administrator's way in, once for all tests: the first-use password change the
/// seed demands, then a sign-in through the login page, then the master page's view model.
/// </summary>
public static class SignedIn
{
    public const string UserName = "admin";
    public const string SeededPassword = "admin";
    public const string NewPassword = "Cytavex-Shell-2026!";

    private static MasterPageViewModel _master;

    public static ForcedPasswordChangeViewModel PasswordChange { get; private set; }

    public static LoginPageViewModel Login { get; private set; }

    public static async Task<MasterPageViewModel> MasterAsync()
    {
        await ShellSession.StartAsync();
        // The session is started on every call, before the cache check. Once the master view model
        // is cached, the sign-in never runs again; that matters because after the first run the
        // seeded password has been replaced.
        if (_master is not null) return _master;

        var first = await LoginHelper.GetLoginResultAsync(ApplicationServiceProvider.ResolveService<LoginService>(), UserName, SeededPassword);
        Assert.Equal(LoginStatus.Success, first.Status);
        Assert.True(first.User.MustChangePassword);

        PasswordChange = ApplicationServiceProvider.CreateInstance<ForcedPasswordChangeViewModel>(
            new ForcedPasswordChangeContext(first.User.Id, UserName, SeededPassword));
        PasswordChange.NewPassword = PasswordChange.ConfirmPassword = NewPassword;
        await PasswordChange.ChangeCommand.Execute(new Window());

        Login = ApplicationServiceProvider.CreateInstance<LoginPageViewModel>();
        Login.Username = UserName;
        Login.Password = NewPassword;
        await Login.LoginCommand.Execute();

        return _master = (MasterPageViewModel)ApplicationServiceProvider.CreateInstance(typeof(MasterPageViewModel));
    }
}
