namespace CytaVex.Print.Documents;

/// <summary>
/// A letter about a project unit: read-only and already formatted, ready to show and to print.
/// </summary>
public sealed class UnitLetter
{
    public string Name { get; init; } = string.Empty;
    public string KindKey { get; init; } = string.Empty;
    public string IssuedOn { get; init; } = string.Empty;

    /// <summary>
    /// ProjectName has no default and stays null unless the builder sets it.
    /// </summary>
    public string ProjectName { get; init; }

    /// <summary>
    /// The three fields below are optional and may be null.
    /// </summary>
    public string? Size { get; init; }
    public string? StatusKey { get; init; }
    public string? BuyerName { get; init; }
}
