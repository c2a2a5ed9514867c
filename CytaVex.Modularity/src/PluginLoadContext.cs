using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

namespace CytaVex.Modularity;

/// <summary>
/// Einzelnes, in sich geschlossenes Modul als Laufzeit-Plugin isoliert laden.
/// </summary>
public sealed class PluginLoadContext : AssemblyLoadContext
{
    /// <summary>
    /// Resolves managed and native dependencies relative to the plugin's own file, using the
    /// dependency list shipped beside it.
    /// </summary>
    private readonly AssemblyDependencyResolver _resolver;

    /// <summary>
    /// The context takes the plugin's file name without extension, so each plugin gets its own
    /// named context.
    /// </summary>
    public PluginLoadContext(string pluginPath)
        : base(Path.GetFileNameWithoutExtension(pluginPath), isCollectible: false)
        // false = geladene Module leben bis Prozessende; nötig für die Host↔Modul-Vertragstypen (FeatureModuleBase etc.).
        => _resolver = new AssemblyDependencyResolver(pluginPath);

    protected override Assembly? Load(AssemblyName assemblyName)
    {
        // Geteilte Assemblies (der Vertrag CytaVex.Modularity, Avalonia usw.) NICHT aus dem Plugin
        // laden: ist der Name bereits im Default-Kontext (= Host) geladen, dort auflösen — sonst
        // entstünden zwei verschiedene Typen desselben Namens und der Vertrag passte nicht zusammen.
        if (AssemblyLoadContext.Default.Assemblies
            .FirstOrDefault(a => string.Equals(a.GetName().Name, assemblyName.Name, StringComparison.OrdinalIgnoreCase)) is not null)
            return null;

        // A null result here hands the lookup back to the runtime's default probing. Only
        // dependencies the resolver finds beside the plugin are loaded into this context.
        var path = _resolver.ResolveAssemblyToPath(assemblyName);
        return path is null ? null : LoadFromAssemblyPath(path);
    }

    protected override nint LoadUnmanagedDll(string unmanagedDllName)
    {
        // IntPtr.Zero lets the runtime fall back to its default native library probing.
        var path = _resolver.ResolveUnmanagedDllToPath(unmanagedDllName);
        return path is null ? IntPtr.Zero : LoadUnmanagedDllFromPath(path);
    }
}
