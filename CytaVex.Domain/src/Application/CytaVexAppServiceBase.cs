using System.Linq;
using CytaVex.Domain;
using Microsoft.AspNetCore.Identity;

namespace CytaVex.Api;

/// <summary>
/// Base of the services that work through the identity managers (users, roles).
/// </summary>
public abstract class CytaVexAppServiceBase : AppServiceBase
{
    protected CytaVexAppServiceBase(ICurrentUser currentUser, ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
    }

    /// <summary>
    /// Turns a refused identity operation into an AppException carrying its reasons.
    /// </summary>
    protected static void CheckErrors(IdentityResult result)
    {
        if (!result.Succeeded)
        {
            throw new AppException(string.Join(" ", result.Errors.Select(error => error.Description)));
        }
    }
}
