/*
 * Wires Mapster mapping into dependency injection using the process-wide global configuration. The
 * static constructor fixes global defaults before any scan, each assembly's mapping registrations
 * are scanned at most once, and the config and mapper are registered only if not already present,
 * so repeated calls from several modules are harmless.
 */
using System.Reflection;
using Mapster;
using MapsterMapper;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace CytaVex.Infrastructure;

public static class MapsterRegistration
{
    private static readonly object Gate = new();

    private static readonly HashSet<Assembly> Scanned = [];

    static MapsterRegistration()
    {
        TypeAdapterConfig.GlobalSettings.Default.ShallowCopyForSameType(true);

        TypeAdapterConfig.GlobalSettings.Default.PreserveReference(true);
    }

    public static IServiceCollection AddMapsterMapping(this IServiceCollection services, Assembly assembly)
    {
        // The lock and the set together make scanning idempotent even when several threads
        // register the same assembly.
        lock (Gate)
        {
            if (Scanned.Add(assembly))
            {
                TypeAdapterConfig.GlobalSettings.Scan(assembly);
            }
        }

        // TryAdd keeps the first registration, so calling this for many assemblies still yields
        // one config singleton and one scoped mapper.
        services.TryAddSingleton(TypeAdapterConfig.GlobalSettings);

        services.TryAddScoped<IMapper, ServiceMapper>();

        return services;
    }
}
