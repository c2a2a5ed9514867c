using System.Threading.Tasks;
using CytaVex.Domain;
using CytaVex.Authorization.Users;
using System.Security.Claims;

namespace CytaVex.Authorization;

/// <summary>Validates user credentials and produces a login result.</summary>
/// <remarks>Validates against the local user store.</remarks>
public class LoginService
{
    private readonly UserManager _userManager;
    private readonly UserClaimsPrincipalFactory _claimsPrincipalFactory;

    public LoginService(UserManager userManager, UserClaimsPrincipalFactory claimsPrincipalFactory)
    {
        _userManager = userManager;
        _claimsPrincipalFactory = claimsPrincipalFactory;
    }

    /// <summary>Password login against the local user store.</summary>
    /// <param name="userNameOrEmail">The user name or email address.</param>
    /// <param name="password">The password.</param>
    /// <param name="shouldLockout">Whether a failed attempt counts toward lockout.</param>
    /// <returns>The login outcome; on success the identity has user id, name, email and role claims.</returns>
    public async Task<LoginResult> LoginAsync(string userNameOrEmail, string password, bool shouldLockout = true)
    {
        // The name lookup runs first; the email lookup happens only when no user has that name.
        var user = await _userManager.FindByNameAsync(userNameOrEmail)
                   ?? await _userManager.FindByEmailAsync(userNameOrEmail);

        // An unknown user gets the same status as a wrong password, so the result does not reveal
        // which accounts exist.
        if (user == null)
            return new LoginResult(LoginStatus.InvalidUserNameOrPassword);
        // The active and lockout checks run before the password check, so a locked or inactive
        // account is refused even with a correct password.
        if (!user.IsActive)
            return new LoginResult(LoginStatus.UserIsNotActive);
        if (_userManager.SupportsUserLockout && await _userManager.IsLockedOutAsync(user))
            return new LoginResult(LoginStatus.LockedOut);

        if (!await _userManager.CheckPasswordAsync(user, password))
        {
            // A failed attempt counts toward lockout only when the caller asks for it and the
            // store supports lockout.
            if (shouldLockout && _userManager.SupportsUserLockout)
                await _userManager.AccessFailedAsync(user);
            return new LoginResult(LoginStatus.InvalidUserNameOrPassword);
        }

        // A successful login clears the failure count, so earlier failures do not carry into the
        // next lockout window.
        if (_userManager.SupportsUserLockout)
            await _userManager.ResetAccessFailedCountAsync(user);

        var principal = await _claimsPrincipalFactory.CreateAsync(user);
        // The identity is cast from the principal built by the factory, which always creates a
        // ClaimsIdentity.
        return new LoginResult(LoginStatus.Success, user, (ClaimsIdentity?)principal.Identity);
    }

    /// <summary>External login; not supported, always reports an unknown external login.</summary>
    public Task<LoginResult> LoginByExternalAsync(string provider, string providerKey) =>
        Task.FromResult(new LoginResult(LoginStatus.UnknownExternalLogin));
}
