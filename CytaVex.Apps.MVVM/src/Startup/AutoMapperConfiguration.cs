using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mapster;
using MapsterMapper;

namespace CytaVex.Apps.MVVM.Startup;

/// <summary>
/// The object mapper that code outside dependency injection maps with (view models' ObjectMapper).
/// Mapster stands where AutoMapper stood: a "profile" is a Mapster <see cref="IRegister"/>, scanned
/// into the global configuration that the container's mapper also uses.
/// </summary>
public static class AutoMapperConfiguration
{
    private static readonly HashSet<Assembly> ScannedAssemblies = [];

    public static IMapper ObjectMapper { get; set; }

    /// <summary>
    /// Builds the mapper over the global configuration, with every profile registered so far.
    /// </summary>
    public static void ConfigureAutoMapper()
    {
        ObjectMapper = new Mapper(TypeAdapterConfig.GlobalSettings);
    }

    public static void RegisterAutoMapperProfiles(List<Type> profiles)
    {
        foreach (var profile in profiles.Where(typeof(IRegister).IsAssignableFrom))
            ((IRegister)Activator.CreateInstance(profile)!).Register(TypeAdapterConfig.GlobalSettings);
    }

    /// <summary>
    /// Registers the profiles of <paramref name="assembly"/>; an assembly already registered is
    /// skipped, so its mappings are not added twice.
    /// </summary>
    public static void RegisterAutoMapperProfiles(Assembly assembly)
    {
        lock (ScannedAssemblies)
        {
            if (ScannedAssemblies.Add(assembly))
                TypeAdapterConfig.GlobalSettings.Scan(assembly);
        }
    }
}
