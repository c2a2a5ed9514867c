namespace CytaVex.Print.Documents;

/// <summary>
/// An apartment page, in the shape the page wants: the six specs a buyer reads, the
/// schedule shown as it stands — never extrapolated — and the two amounts with what
/// is left on them. Every value here is already laid out, so the document and the
/// approximation the user prints from cannot tell different stories about one
/// apartment.
/// </summary>
public sealed class ApartmentFiche
{
    public required string Name { get; init; }

    public required string Bloc { get; init; }

    public required string Floor { get; init; }

    public required string Kind { get; init; }

    public required string Facade { get; init; }

    /// <summary>
    /// Left empty rather than required, so an apartment without a recorded size still prints; the
    /// page shows whatever text arrives.
    /// </summary>
    public string Size { get; init; } = string.Empty;

    /// <summary>Key, not text — the word the buyer reads is the one the screen shows.</summary>
    public string StatusKey { get; init; } = string.Empty;

    /// <summary>Quoted, or stated elsewhere — empty when neither says.</summary>
    public string PricePerSqm { get; init; } = string.Empty;

    /// <summary>Quoted, or stated elsewhere — empty when neither says.</summary>
    public string TotalPrice { get; init; } = string.Empty;

    /// <summary>
    /// Lines appear exactly as given and in that order; an empty list prints no schedule rather
    /// than one projected from the total price.
    /// </summary>
    public IReadOnlyList<ApartmentScheduleLine> Schedule { get; init; } = [];

    /// <summary>
    /// Paid and Remaining arrive already formatted, so the document never subtracts one from the
    /// other or from the total price.
    /// </summary>
    public string Paid { get; init; } = string.Empty;

    public string Remaining { get; init; } = string.Empty;

    /// <summary>
    /// The buyer fields are nullable: null means no buyer is attached, which is a different case
    /// from an empty default string.
    /// </summary>
    public string? BuyerName { get; init; }

    public string? BuyerPhone { get; init; }

    public string? BuyerEmail { get; init; }

    /// <summary>
    /// Formatted date text, empty by default, so a caller that omits it gets a blank line instead
    /// of today's date.
    /// </summary>
    public string IssuedOn { get; init; } = string.Empty;

    /// <summary>
    /// File references, in the order the building's own set is indexed in —
    /// resolved to rendering data in the print service's space, so this document
    /// neither names one of its files nor reads what it holds.
    /// </summary>
    public IReadOnlyList<string> Photos { get; init; } = [];
}
