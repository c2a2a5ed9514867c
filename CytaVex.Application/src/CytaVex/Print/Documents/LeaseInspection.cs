namespace CytaVex.Print.Documents;

/// <summary>
/// An inspection report for a lease, ready to show and to print. Every value is already formatted.
/// </summary>
public sealed class LeaseInspection
{
    /// <summary>
    /// LeaseNumber and PropertyLabel have no default and stay null unless set.
    /// </summary>
    public string LeaseNumber { get; init; }
    public string KindKey { get; init; } = string.Empty;
    public string Date { get; init; } = string.Empty;

    public string PropertyLabel { get; init; }
    public string? TenantName { get; init; }
    public string? Notes { get; init; }

    /// <summary>
    /// Each signature flag is false unless the builder sets it.
    /// </summary>
    public bool TenantSigned { get; init; }
    public bool LandlordSigned { get; init; }

    /// <summary>
    /// Defaults to an empty array, so a report without rooms still loops safely.
    /// </summary>
    public IReadOnlyList<InspectionRoom> Rooms { get; init; } = Array.Empty<InspectionRoom>();
}
