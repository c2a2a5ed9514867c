namespace CytaVex.Carriers;

/// <summary>
/// One carrier kind's static knowledge — its kind slug, label key, required
/// permission and entity type, plus name lookup, search and existence checks.
/// </summary>
public interface ICarrierProvider
{
    /// <summary>The Web DTO slug (= <c>CarrierKinds.*</c>).</summary>
    string Kind { get; }

    /// <summary>i18n key of the human label.</summary>
    string KindLabelKey { get; }

    /// <summary>
    /// The permission the caller must hold to search eligible carriers of this kind.
    /// </summary>
    string RequiredPermission { get; }

    /// <summary>The entity name (logging / lookup debugging).</summary>
    string EntityType { get; }

    /// <summary>
    /// Human names for <paramref name="ids"/>; missing/forbidden rows are omitted.
    /// </summary>
    Task<IReadOnlyDictionary<Guid, string>> NamesAsync(IReadOnlyList<Guid> ids);

    /// <summary>Picker search (name/ref substring).</summary>
    Task<IReadOnlyList<CarrierOption>> SearchAsync(string term, int take);

    /// <summary>Whether this carrier still exists for the caller.</summary>
    Task<bool> ExistsAsync(Guid id);
}
