using System;

namespace CytaVex.Realtime;

/// <summary>
/// Builds and parses the composite Presence key for an open window.
///
/// <para>
/// Presence is keyed by the concrete ViewModel TYPE ("which screen"), not the URL: a
/// secondary window shares the parent page's URL, so the URL cannot tell two windows of
/// the same screen apart.
/// </para>
///
/// <para>
/// The key is composite — <c>"&lt;vmType&gt;#&lt;entityType&gt;:&lt;entityId&gt;"</c>
/// e.g. <c>"SiteDetailsViewModel#site:1d6764b8f2ca41f6820b401a4483c212"</c> — so it tells
/// WHICH records are being edited. The <c>"#entity:id"</c> suffix is APPENDED, never
/// inserted, so callers that only know the ViewModel type can still match the key via
/// <see cref="PageOf"/>.
/// </para>
/// </summary>
public static class ScreenKey
{
    /// <summary>
    /// Changing this breaks matching with keys already built by other clients and the hub.
    /// </summary>
    private const char Separator = '#';

    /// <summary>
    /// Build the Presence key for an open window.
    /// </summary>
    /// <param name="viewModelTypeName">
    /// The concrete ViewModel type name (the "which screen" half).
    /// </param>
    /// <param name="entityType">
    /// The canonical entity key (e.g. <c>"Site"</c>), or <c>null</c> for windows that have
    /// no persisted entity.
    /// </param>
    /// <param name="entityId">
    /// The record id, or <c>null</c>. When <paramref name="entityType"/> is set but
    /// <paramref name="entityId"/> is null or empty, the key falls back to the bare
    /// ViewModel-type form — the window has no stable identity to key on.
    /// </param>
    public static string For(string viewModelTypeName, string entityType = null, Guid? entityId = null)
    {
        // An empty Guid counts as no id, so unsaved records fall back to the bare screen key
        // rather than all sharing one all-zero key.
        if (!string.IsNullOrWhiteSpace(entityType)
            && entityId is { } idValue
            && idValue != Guid.Empty)
        {
            // Lowercasing the entity type and the "N" format (32 hex digits, no dashes) keep keys
            // for the same record identical whatever the caller's casing.
            return viewModelTypeName + Separator + entityType.Trim().ToLowerInvariant()
                + ":" + idValue.ToString("N");
        }

        return viewModelTypeName;
    }

    /// <summary>
    /// The page/ViewModel-type half of a Presence key — everything before the first
    /// <c>'#'</c>. Returns the key unchanged when it carries no entity suffix, and an
    /// empty string for a null or blank key.
    /// </summary>
    public static string PageOf(string screenKey)
    {
        if (string.IsNullOrWhiteSpace(screenKey))
        {
            return string.Empty;
        }

        // Only the first '#' counts, so the rule depends on type names never containing '#'.
        var sep = screenKey.IndexOf(Separator);
        return sep < 0 ? screenKey : screenKey.Substring(0, sep);
    }
}
