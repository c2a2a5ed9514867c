/*
 * Tests how ModuleDiscovery finds feature modules. Installed modules are matched by a file-name
 * pattern. Plugins load from a folder and from its direct subfolders, each into its own
 * PluginLoadContext, while sharing the contract assembly with the host. Mono.Cecil rewrites a copy
 * of the sample module's assembly to give it another name or a different referenced version of
 * CytaVex.Modularity. Failures reach a callback that fills _errors, so tests can check that a bad
 * file is reported while the others still load.
 */
using System.Runtime.Loader;
using CytaVex.Modularity;
using CytaVex.Modules.Sample;
using Mono.Cecil;

namespace CytaVex.Modularity.Tests;

public sealed class ModuleDiscoveryTests : IDisposable
{
    /// <summary>
    /// A unique path under the temp folder that is not created here; the missing-folder test
    /// depends on it not existing.
    /// </summary>
    private readonly string _plugins = Path.Combine(Path.GetTempPath(), "cytavex-plugins-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Filled by the callback passed in LoadPlugins, with one entry for each file that failed to
    /// load.
    /// </summary>
    private readonly List<(string Path, Exception Error)> _errors = [];

    private static string SamplePath => typeof(SampleModule).Assembly.Location;

    public void Dispose()
    {
        if (Directory.Exists(_plugins))
            Directory.Delete(_plugins, recursive: true);
    }

    [Fact]
    public void InstalledModulesAreFoundByTheirFileName()
    {
        // Exactly one installed assembly, the sample module, is expected to match the pattern.
        var modules = ModuleDiscovery.DiscoverInstalledModules("CytaVex.Modules.*.dll");

        var module = Assert.Single(modules);
        Assert.IsType<SampleModule>(module);
        Assert.Equal("CytaVex.Modules.Sample", module.Name);
    }

    [Fact]
    public void PluginsLoadFromTheFolderAndOneFolderDownEachInItsOwnContext()
    {
        Directory.CreateDirectory(Path.Combine(_plugins, "nested"));
        WriteCopy(Path.Combine(_plugins, "CytaVex.Modules.Top.dll"), "CytaVex.Modules.Top", null);
        File.Copy(SamplePath, Path.Combine(_plugins, "nested", "CytaVex.Modules.Sample.dll"));

        var modules = LoadPlugins();

        Assert.Empty(_errors);
        // The file at the top level is listed before the one in the nested folder.
        Assert.Equal(["CytaVex.Modules.Top", "CytaVex.Modules.Sample"], modules.Select(m => m.Name));
        Assert.All(modules, m => Assert.IsType<PluginLoadContext>(AssemblyLoadContext.GetLoadContext(m.GetType().Assembly)));
        // The contract is shared with the host, so the plugin's menu is read through host types.
        Assert.Equal("Sample", modules[1].GetMenuContributions().Single().Text);
    }

    [Fact]
    public void APluginBuiltOnAnotherSdkMajorVersionIsRefused()
    {
        Directory.CreateDirectory(_plugins);
        var host = typeof(IFeatureModule).Assembly.GetName().Version!;
        // Only the major version of the referenced contract goes up by one. The loader refuses the
        // plugin, and the error message quotes the host's version.
        WriteCopy(Path.Combine(_plugins, "CytaVex.Modules.Future.dll"), "CytaVex.Modules.Future", new Version(host.Major + 1, 0, 0, 0));

        var modules = LoadPlugins();

        Assert.Empty(modules);
        var (path, error) = Assert.Single(_errors);
        Assert.EndsWith("CytaVex.Modules.Future.dll", path);
        Assert.Contains("major versions must match", error.Message);
        Assert.Contains(host.ToString(), error.Message);
    }

    [Fact]
    public void APluginThatFailsToLoadIsReportedAndTheOthersStillLoad()
    {
        Directory.CreateDirectory(Path.Combine(_plugins, "good"));
        // Four arbitrary bytes are not a valid assembly, so loading this file fails and the
        // failure goes to the callback.
        File.WriteAllBytes(Path.Combine(_plugins, "Broken.dll"), [1, 2, 3, 4]);
        File.Copy(SamplePath, Path.Combine(_plugins, "good", "CytaVex.Modules.Sample.dll"));

        var modules = LoadPlugins();

        Assert.Equal("CytaVex.Modules.Sample", Assert.Single(modules).Name);
        Assert.EndsWith("Broken.dll", Assert.Single(_errors).Path);
    }

    [Fact]
    public void AMissingPluginsFolderMeansNoPlugins()
    {
        Assert.Empty(LoadPlugins());
        Assert.Empty(_errors);
    }

    private IReadOnlyList<IFeatureModule> LoadPlugins() =>
        ModuleDiscovery.LoadPluginModules(_plugins, (path, error) => _errors.Add((path, error)));

    /// <summary>A copy of the sample module under another assembly name, optionally built against another SDK version.</summary>
    private static void WriteCopy(string target, string assemblyName, Version? sdkVersion)
    {
        using var assembly = AssemblyDefinition.ReadAssembly(SamplePath);
        // Both the assembly name and the main module's file name change, so the copy carries an
        // identity distinct from the sample's.
        assembly.Name.Name = assemblyName;
        assembly.MainModule.Name = assemblyName + ".dll";
        if (sdkVersion != null)
            assembly.MainModule.AssemblyReferences.Single(r => r.Name == "CytaVex.Modularity").Version = sdkVersion;
        assembly.Write(target);
    }
}
