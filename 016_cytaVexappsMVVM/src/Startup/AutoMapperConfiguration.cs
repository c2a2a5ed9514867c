using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AutoMapper;

namespace cytaVex.apps.MVVM.Startup;

public static class AutoMapperConfiguration
{
    private static List<Type> Profiles { get; } = new List<Type>();

    public static IMapper ObjectMapper { get; set; }

    /// <summary>
    /// Only profiles registered before this call go into the mapper; profiles added later need
    /// another call to take effect.
    /// </summary>
    public static void ConfigureAutoMapper()
    {
        ObjectMapper = new MapperConfiguration(cfg => { foreach (var profile in Profiles) cfg.AddProfile(profile); }).CreateMapper();
    }

    public static void RegisterAutoMapperProfiles(List<Type> profiles)
    {
        Profiles.AddRange(profiles);
    }

    public static void RegisterAutoMapperProfiles(Assembly assembly)
    {
        // The list keeps duplicates, so registering the same assembly twice queues its profiles
        // twice.
        var types = assembly.GetTypes().Where(type => typeof(Profile).IsAssignableFrom(type));

        Profiles.AddRange(types);
    }
}
