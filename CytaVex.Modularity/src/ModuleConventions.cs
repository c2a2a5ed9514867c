using System.Linq;
using System.Reflection;
using Mapster;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Modularity;

/// <summary>
/// Default service + mapping registration rules applied to every feature assembly automatically:
///
/// <b>DI</b> — any non-abstract class whose name ends with
/// <c>Service</c>, <c>ViewModel</c>, <c>Factory</c>, <c>ModelContributor</c> or one of the provider suffixes,
/// or that implements <c>IEntityUiProvider</c>, <c>ISearchProvider</c> or <c>IInteractionComposer</c>, is registered
/// as itself and against all its implemented interfaces with transient lifetime.
///
/// <b>Mapping</b> — each assembly is scanned once by Mapster, so its mapping registrations land in
/// <c>TypeAdapterConfig.GlobalSettings</c>.
/// </summary>
public static class ModuleConventions
{
    /// <summary>
    /// Runs once, before the first call into this class, so these Mapster defaults are set before
    /// any assembly is scanned.
    /// </summary>
    static ModuleConventions()
    {
        // members whose source and target are the same type are copied by reference instead of being mapped again
        TypeAdapterConfig.GlobalSettings.Default.ShallowCopyForSameType(true);
        // keep object identity for references that occur more than once in a source graph
        TypeAdapterConfig.GlobalSettings.Default.PreserveReference(true);
    }

    public static void RegisterFeatureDefaults(IServiceCollection services, Assembly assembly)
    {
        // Check and scan happen under one lock so concurrent callers cannot scan the same assembly
        // twice into the global config.
        lock (ScanGate)
            if (ScannedAssemblies.Add(assembly))
                TypeAdapterConfig.GlobalSettings.Scan(assembly);

        // Unlike the mapping scan, this is not deduplicated: a second call for the same assembly
        // appends every matching registration again.
        services.Scan(scan => scan
            .FromAssemblies(assembly)
            .AddClasses(c => c.Where(t =>
                !t.IsAbstract &&
                (t.Name.EndsWith("Service") ||
                 t.Name.EndsWith("ViewModel") ||
                 t.Name.EndsWith("Factory") ||
                 t.Name.EndsWith("ModelContributor") ||
                 t.Name.EndsWith("CarrierProvider") ||
                 t.Name.EndsWith("AllocationProvider") ||
                 t.Name.EndsWith("ExportProvider") ||
                 t.Name.EndsWith("PrintProvider") ||
                 t.Name.EndsWith("LineageProvider") ||
                 typeof(IEntityUiProvider).IsAssignableFrom(t) ||
                 typeof(ISearchProvider).IsAssignableFrom(t) ||
                 typeof(IInteractionComposer).IsAssignableFrom(t))))
            .AsSelfWithInterfaces()
            .WithTransientLifetime());
    }

    private static readonly object ScanGate = new();
    private static readonly HashSet<Assembly> ScannedAssemblies = [];
}
