using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Authorization;
using CytaVex.Domain;

namespace CytaVex.Apps.MVVM.Helpers;

/// <summary>
/// The two steps of a sign-in that every login path shares: check the credentials, then make the
/// user the session's user.
/// </summary>
public static class LoginHelper
{
    public static Task<LoginResult> GetLoginResultAsync(LoginService loginService, string userNameOrEmail, string password) =>
        loginService.LoginAsync(userNameOrEmail, password);

    /// <summary>
    /// Only a successful result carries a user; any other result leaves the session as it was.
    /// </summary>
    public static Task SetUserIntoSessionAsync(LoginResult loginResult)
    {
        if (loginResult?.Status != LoginStatus.Success || loginResult.User is null)
            return Task.CompletedTask;

        AppSession.UserId = loginResult.User.Id;
        AppSession.TenantId = loginResult.User.TenantId;
        AppSession.CurrentUser = loginResult.User;
        ApplicationLocalDataProvider.LoginResult = loginResult;
        return Task.CompletedTask;
    }
}
