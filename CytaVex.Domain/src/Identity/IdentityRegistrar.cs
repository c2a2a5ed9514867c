/*
 * Registers logging and the user, role, claims-principal and login services with the dependency
 * container, each identity service as scoped, so one instance is shared per scope.
 */
using CytaVex.Authorization;
using CytaVex.Authorization.Roles;
using CytaVex.Authorization.Users;

using Microsoft.Extensions.DependencyInjection;
#pragma warning disable EF1001

namespace CytaVex.Identity;

public static class IdentityRegistrar
{
    public static void Register(IServiceCollection services)
    {
        services.AddLogging();

        services.AddScoped<UserManager>();

        services.AddScoped<RoleManager>();

        services.AddScoped<UserClaimsPrincipalFactory>();

        services.AddScoped<LoginService>();
    }
}
