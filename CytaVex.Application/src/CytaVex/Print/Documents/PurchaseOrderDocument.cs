/*
 * Carries one purchase order as init-only values fixed at construction; Number, SupplierName,
 * ProjectName and Subject are required and must be set in the object initializer.
 */
namespace CytaVex.Print.Documents;

/// <summary>
/// Purchase order: pure document data. Monetary amounts are display strings.
/// </summary>
public sealed class PurchaseOrderDocument
{
    public required string Number { get; init; }
    public string Date { get; init; } = string.Empty;
    public required string SupplierName { get; init; }
    public required string ProjectName { get; init; }
    public required string Subject { get; init; }
    public string? ExecutionDelay { get; init; }
    /// <summary>
    /// Defaults to an empty array when not set.
    /// </summary>
    public IReadOnlyList<PurchaseOrderDocLine> Lines { get; init; } = Array.Empty<PurchaseOrderDocLine>();
    public string TotalExclTax { get; init; } = string.Empty;
    public string TotalVat { get; init; } = string.Empty;
    public string TotalInclTax { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to false; the two retention strings below then stay empty unless set.
    /// </summary>
    public bool HasRetention { get; init; }
    public string RetentionPercent { get; init; } = string.Empty;
    public string RetentionAmount { get; init; } = string.Empty;
}
