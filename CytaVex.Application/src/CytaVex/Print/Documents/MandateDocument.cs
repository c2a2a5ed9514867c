/*
 * Holds a mandate as strings set once through init-only properties, for code that shows or prints
 * it.
 */
namespace CytaVex.Print.Documents;

/// <summary>
/// A mandate document: read-only and already formatted, ready to show and to print.
/// </summary>
public sealed class MandateDocument
{
    public string Number { get; init; }

    public string IssuedOn { get; init; } = string.Empty;

    public string OwnerName { get; init; }
    public string? OwnerContact { get; init; }
    public string ListingName { get; init; }
    public string ListingAddress { get; init; }
    public string ListingSize { get; init; }
    public string? TerminationReason { get; init; }

    /// <summary>
    /// These values default to the empty string, so one left unset reads as empty rather than null.
    /// </summary>
    public string KindKey { get; init; } = string.Empty;
    public string StartDate { get; init; } = string.Empty;
    public string Duration { get; init; } = string.Empty;
    public string LastDay { get; init; } = string.Empty;

    public string FeePercent { get; init; } = string.Empty;
    public string FeeBasisKey { get; init; } = string.Empty;

    public string ExclusivityKey { get; init; } = string.Empty;
    public string? Notes { get; init; }

    /// <summary>
    /// TerminatedOn has no default, so it stays null unless the initializer sets it, as
    /// TerminationReason does.
    /// </summary>
    public string? TerminatedOn { get; init; }
}
