using CytaVex.Domain;
using CytaVex.Repositories.Authentication.Dto;
using CytaVex.Roles.Dto;

namespace CytaVex.Apps.MVVM.Services.Application;

/// <summary>
/// Process-wide static cache of the login result, the role and permissions of the signed-in user.
/// Every property stays null until something assigns it, and access is not synchronized.
/// </summary>
public static class ApplicationLocalDataProvider
{
    public static List<GetUserPermissionsDto> Permissions { get; set; }

    public static LoginResult LoginResult { get; set; }

    /// <summary>
    /// The role the user holds in the current company.
    /// </summary>
    public static RoleDto CurrentUserRole { get; set; }

    public static string ButtonClick { get; set; }
}
