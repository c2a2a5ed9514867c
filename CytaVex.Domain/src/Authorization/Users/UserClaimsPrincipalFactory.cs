using System;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Threading.Tasks;
using CytaVex.Domain;
using CytaVex.Authorization.Roles;

namespace CytaVex.Authorization.Users;

/// <summary>Builds the claims identity for an authenticated local user.</summary>
public class UserClaimsPrincipalFactory
{
    private readonly UserManager _userManager;

    public UserClaimsPrincipalFactory(UserManager userManager)
    {
        _userManager = userManager;
    }

    /// <summary>Creates a principal carrying the caller's user id, user name, email and role names.</summary>
    /// <param name="user">The user the principal is being issued for.</param>
    /// <returns>The populated <see cref="ClaimsPrincipal"/>.</returns>
    public async Task<ClaimsPrincipal> CreateAsync(User user)
    {
        // Role names come from the user manager rather than the Roles navigation, so they need not
        // be loaded on the user.
        var roles = await _userManager.GetRolesAsync(user);

        // The "Application" authentication type is set, so IsAuthenticated on this identity
        // returns true.
        var identity = new ClaimsIdentity("Application");
        identity.AddClaim(new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()));
        // A null user name becomes an empty Name claim instead of a missing claim.
        identity.AddClaim(new Claim(ClaimTypes.Name, user.UserName ?? string.Empty));
        // The email claim is omitted when there is no address, so consumers must allow for its
        // absence.
        if (user.EmailAddress != null)
            identity.AddClaim(new Claim(ClaimTypes.Email, user.EmailAddress));
        foreach (var role in roles)
            identity.AddClaim(new Claim(ClaimTypes.Role, role));

        return new ClaimsPrincipal(identity);
    }
}
