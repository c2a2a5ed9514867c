namespace CytaVex.Print.Documents;

/// <summary>
/// Rent receipt: pure document data. Display strings only.
/// </summary>
public sealed class RentReceipt
{
    public required string TenantName { get; init; }
    public required string PropertyLabel { get; init; }
    /// <summary>
    /// Null when the receipt is not tied to a numbered lease.
    /// </summary>
    public string? LeaseNumber { get; init; }

    /// <summary>
    /// Period covered, as a display string (unit suffix baked in).
    /// </summary>
    public string Period { get; init; } = string.Empty;

    /// <summary>
    /// Final period day as a display string. Null when the view supplies none.
    /// </summary>
    public string? PeriodEnd { get; init; }

    public string Rent { get; init; } = string.Empty;
    /// <summary>
    /// Null when no charges apply, unlike the rent, which defaults to empty text; the total already
    /// includes the charges either way.
    /// </summary>
    public string? Charges { get; init; }

    /// <summary>Total paid incl. charges, as a display string.</summary>
    public string Total { get; init; } = string.Empty;

    /// <summary>
    /// Payment date may be null when unknown, while the issue date below always holds text, empty
    /// by default.
    /// </summary>
    public string? PaidOn { get; init; }

    /// <summary>
    /// Payment means key (cash / cheque / transfer): records how the rent
    /// arrived. Empty when unknown or out of context.
    /// </summary>
    public string? PaymentMeansKey { get; init; }

    public string IssuedOn { get; init; } = string.Empty;
}
