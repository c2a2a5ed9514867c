namespace CytaVex.Print.Documents;

/// <summary>
/// A letter about a project: read-only and already formatted, ready to show and to print.
/// </summary>
public sealed class ProjectLetter
{
    /// <summary>
    /// Only Name and IssuedOn default to empty strings; the other fields here may be null.
    /// </summary>
    public string Name { get; init; } = string.Empty;
    public string IssuedOn { get; init; } = string.Empty;

    public string? Address { get; init; }
    public string? Description { get; init; }
    public string? StartedOn { get; init; }
    public string? StatusKey { get; init; }
}
