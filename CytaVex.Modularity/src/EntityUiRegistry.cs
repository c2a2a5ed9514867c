/*
 * Routes open-detail and journal-name requests for an entity type to the IEntityUiProvider that
 * claimed that type. The type-to-provider map is built from the container on the first call to any
 * public member and reused afterwards, so providers registered after that are not seen. Lookups
 * trim the type name and ignore case.
 */
namespace CytaVex.Modularity;

using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Opens an entity's detail screen through the Module that registered an
/// <see cref="IEntityUiProvider"/> for its type. Providers are collected from
/// the container the first time they are needed.
/// </summary>
public sealed class EntityUiRegistry : IEntityUi
{
    private readonly IServiceProvider _serviceProvider;
    private Dictionary<string, IEntityUiProvider>? _providers;

    public EntityUiRegistry(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public bool CanOpen(string entityType) => Providers.ContainsKey(Normalize(entityType));

    public Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
    {
        if (!Providers.TryGetValue(Normalize(entity.EntityType), out var provider))
        {
            throw new InvalidOperationException(
                $"No module registered an IEntityUiProvider for entity type '{entity.EntityType}'.");
        }

        return provider.OpenDetailAsync(entity, context);
    }

    public string? JournalEntityNameOf(string entityType) =>
        Providers.TryGetValue(Normalize(entityType), out var provider)
            ? provider.JournalEntityNameOf(entityType)
            : null;

    private Dictionary<string, IEntityUiProvider> Providers => _providers ??= Build();

    private Dictionary<string, IEntityUiProvider> Build()
    {
        var providers = new Dictionary<string, IEntityUiProvider>(StringComparer.OrdinalIgnoreCase);
        // When the container returns no collection, the map stays empty: CanOpen answers false,
        // JournalEntityNameOf returns null and OpenDetailAsync throws.
        var registered = _serviceProvider.GetService<IEnumerable<IEntityUiProvider>>()
            ?? Array.Empty<IEntityUiProvider>();

        foreach (var provider in registered)
        {
            foreach (var entityType in provider.EntityTypes)
            {
                // If two providers claim the same type, for example "Invoice" and "invoice ", the
                // one enumerated later replaces the earlier one without error.
                providers[Normalize(entityType)] = provider;
            }
        }

        return providers;
    }

    private static string Normalize(string entityType) => entityType.Trim();
}
