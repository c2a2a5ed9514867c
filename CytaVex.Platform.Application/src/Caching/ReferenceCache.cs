using System.Collections.Concurrent;

namespace CytaVex.Caching;

/// <summary>
/// Le cache des données de référence - voir IReferenceCache. Chaque entrée vit
/// <see cref="Lifetime"/>, la même durée pour toutes les clés.
/// </summary>
public sealed class ReferenceCache : IReferenceCache
{
    /// <summary>
    /// One lifetime for every key. An entry stored at 12:00:00 is served until just before
    /// 12:01:00.
    /// </summary>
    public static readonly TimeSpan Lifetime = TimeSpan.FromSeconds(60);

    private readonly ConcurrentDictionary<string, (DateTime StoredAt, object Value)> _entries = new();
    private readonly Func<DateTime> _now;

    /// <summary>L'horloge est injectable ; par défaut, <see cref="DateTime.UtcNow"/>.</summary>
    public ReferenceCache(Func<DateTime>? now = null)
    {
        // An injected clock lets tests check expiry without waiting.
        _now = now ?? (() => DateTime.UtcNow);
    }

    public async Task<T?> GetOrLoadAsync<T>(string key, Func<Task<T?>> load) where T : class
    {
        // Deux appels concurrents qui ratent ensemble le cache lancent tous deux le générateur ;
        // le dernier résultat enregistré remplace l'autre.
        if (_entries.TryGetValue(key, out var existing)
            && _now() - existing.StoredAt < Lifetime
            && existing.Value is T cached)
        {
            return cached;
        }

        // This is reached on a miss, on an expired entry, or when the stored value is not a T. In
        // every case, a non-null load replaces the entry.
        var loaded = await load();
        // Null results are never stored, so a missing value is loaded again on every call.
        if (loaded is not null)
        {
            _entries[key] = (_now(), loaded);
        }
        return loaded;
    }

    /// <summary>
    /// Removing a key that is absent does nothing.
    /// </summary>
    public void Invalidate(string key) => _entries.TryRemove(key, out _);

    /// <summary>
    /// Every key reloads on its next read.
    /// </summary>
    public void Clear() => _entries.Clear();
}
