namespace CytaVex.Print.Documents;

/// <summary>
/// A listing showcase: every value already formatted, ready to show and to print.
/// </summary>
public sealed class ListingShowcase
{
    /// <summary>
    /// Name and Facts have no default and stay null unless the builder sets them.
    /// </summary>
    public string Name { get; init; }

    public string Facts { get; init; }

    /// <summary>
    /// Details defaults to an empty array, never null.
    /// </summary>
    public IReadOnlyList<ShowcaseFact> Details { get; init; } = Array.Empty<ShowcaseFact>();

    /// <summary>The cover photo, as an inline data URI, or <see langword="null"/> to print without one.</summary>
    public string? CoverDataUri { get; init; }

    /// <summary>Every photo after the cover, each as an inline data URI.</summary>
    public IReadOnlyList<string> Photos { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Both may be null.
    /// </summary>
    public string? Price { get; init; }
    public string? Description { get; init; }
}
