namespace CytaVex.Print.Documents;

/// <summary>
/// A letter about a lease: read-only and already formatted, ready to show and to print.
/// </summary>
public sealed class LeaseLetter
{
    public string Reference { get; init; } = string.Empty;
    public string IssuedOn { get; init; } = string.Empty;

    /// <summary>
    /// TenantName, StartDate, EndDate and Rent have no default and stay null unless set.
    /// </summary>
    public string TenantName { get; init; }

    public string? PropertyLabel { get; init; }

    public string StartDate { get; init; }
    public string EndDate { get; init; }

    public string Rent { get; init; }
    /// <summary>
    /// Charges may be null, unlike Rent.
    /// </summary>
    public string? Charges { get; init; }
}
