namespace CytaVex.Print.Documents;

/// <summary>
/// A letter about a person: read-only and already formatted, ready to show and to print.
/// </summary>
public sealed class ClientLetter
{
    /// <summary>
    /// FullName and IssuedOn default to empty strings, never null.
    /// </summary>
    public string FullName { get; init; } = string.Empty;
    public string IssuedOn { get; init; } = string.Empty;

    /// <summary>
    /// Contact and registration fields are optional and may be null.
    /// </summary>
    public string? Address { get; init; }
    public string? Phone { get; init; }
    public string? Email { get; init; }

    public string? Nif { get; init; }
    public string? Nis { get; init; }
    public string? Rc { get; init; }
}
