using System.Reflection;

namespace CytaVex.Modularity;

/// <summary>
/// Finds and instantiates <see cref="IFeatureModule"/> implementations, either from assemblies installed next to the
/// host or from drop-in plugin DLLs loaded into their own load contexts.
/// </summary>
public static class ModuleDiscovery
{
    /// <summary>
    /// Discovers modules from the assemblies in <paramref name="baseDirectory"/> whose file names match
    /// <paramref name="moduleAssemblyPattern"/>; every <see cref="IFeatureModule"/> implementation found is instantiated.
    /// No strongly-typed assembly-name list is needed.
    /// </summary>
    /// <param name="moduleAssemblyPattern">
    /// File name glob for module implementation assemblies,
    /// e.g. "CytaVex.Modules.MaterialModule.dll".
    /// </param>
    /// <param name="baseDirectory">
    /// Optional base directory; defaults to AppContext.BaseDirectory when null.
    /// </param>
    public static IReadOnlyList<IFeatureModule> DiscoverInstalledModules(string moduleAssemblyPattern, string? baseDirectory = null)
    {
        baseDirectory ??= AppContext.BaseDirectory;

        var modules = new List<IFeatureModule>();
        // Sorting by path keeps load order and module order stable, since directory enumeration
        // order is unspecified.
        foreach (var path in Directory.GetFiles(baseDirectory, moduleAssemblyPattern).OrderBy(p => p))
        {
            // Nothing here is caught, so a bad installed assembly or a throwing module constructor
            // aborts the whole discovery.
            var assembly = Assembly.Load(AssemblyName.GetAssemblyName(path));
            modules.AddRange(CreateModules(assembly));
        }

        return modules;
    }

    /// <summary>
    /// Loads drop-in plugin DLLs from <paramref name="pluginsDirectory"/>.
    /// Expected layout: `plugins/&lt;feature&gt;.dll` or `plugins/&lt;feature&gt;/&lt;feature&gt;.dll` (one folder deep).
    /// Each assembly is loaded into its own <see cref="PluginLoadContext"/>, its SDK major version is checked against the host
    /// before any type is instantiated, and every <see cref="IFeatureModule"/> implementation it holds is created.
    /// A plugin that fails to load is skipped and reported through <paramref name="onPluginLoadError"/>.
    /// </summary>
    public static IReadOnlyList<IFeatureModule> LoadPluginModules(string pluginsDirectory, Action<string, Exception>? onPluginLoadError = null)
    {
        // A missing plugins folder means no plugins, not an error.
        if (!Directory.Exists(pluginsDirectory))
            return [];

        // DLLs directly in the plugins folder plus those one subfolder deep
        var dllPaths = Directory.GetFiles(pluginsDirectory, "*.dll", SearchOption.TopDirectoryOnly)
            .Concat(Directory.GetDirectories(pluginsDirectory).SelectMany(dir => Directory.GetFiles(dir, "*.dll", SearchOption.TopDirectoryOnly)))
            .OrderBy(p => p);

        var modules = new List<IFeatureModule>();
        foreach (var path in dllPaths)
        {
            try
            {
                // Every DLL gets its own context, even one sitting next to a plugin as its
                // dependency.
                var context = new PluginLoadContext(path);
                var assembly = context.LoadFromAssemblyPath(path);
                // Checked before CreateModules, so no type from an incompatible plugin is ever
                // instantiated.
                EnsureCompatibleSdkVersion(assembly);
                // ToList creates every module before AddRange, so if one constructor throws, none
                // from that DLL are kept.
                var assemblyModules = CreateModules(assembly).ToList();
                // DLLs without a module, such as a plugin's own dependencies, are skipped without
                // reporting.
                if (assemblyModules.Count == 0)
                    continue;
                modules.AddRange(assemblyModules);
            }
            catch (Exception ex)
            {
                // skip the broken one, keep the host running (caller decides how to surface it)
                onPluginLoadError?.Invoke(path, ex);
            }
        }

        return modules;
    }

    /// <summary>
    /// Version compat check: a plugin built against a different SDK *major* version than
    /// the host fails with a message identifying both versions. Only the Major component is compared.
    /// </summary>
    private static void EnsureCompatibleSdkVersion(Assembly pluginAssembly)
    {
        var sdkName = typeof(IFeatureModule).Assembly.GetName();
        var referenced = pluginAssembly.GetReferencedAssemblies()
            .FirstOrDefault(a => string.Equals(a.Name, sdkName.Name, StringComparison.OrdinalIgnoreCase));
        if (referenced is null)
            return;   // plugin doesn't reference the SDK at all — nothing to check (will simply find no IFeatureModule per CreateModules)

        // If either version is missing, nothing is checked; a plugin built on 2.3 passes under a
        // 2.9 host, but one built on 1.x fails under 2.x.
        if (referenced.Version?.Major is int pluginMajor && sdkName.Version?.Major is int hostMajor && pluginMajor != hostMajor)
            throw new InvalidOperationException(
                $"Plugin '{pluginAssembly.GetName().Name}' was built against SDK {referenced.Version} but the host provides {sdkName.Version}; "
                + "major versions must match.");
    }

    /// <summary>
    /// Each module type needs a public parameterless constructor, otherwise Activator throws.
    /// </summary>
    private static IEnumerable<IFeatureModule> CreateModules(Assembly assembly) =>
        assembly.GetTypes()
            .Where(t => !t.IsAbstract && !t.IsInterface && typeof(IFeatureModule).IsAssignableFrom(t))
            .Select(t => (IFeatureModule)Activator.CreateInstance(t)!);
}
