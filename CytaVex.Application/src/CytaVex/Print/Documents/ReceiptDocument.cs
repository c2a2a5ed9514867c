namespace CytaVex.Print.Documents;

/// <summary>
/// The deposit receipt: a free money movement, not tied to a sale; serves for
/// both the sales context and the worksite context. Pure document data;
/// <see cref="Total"/> is a display string (no numeric field).
/// </summary>
public sealed class ReceiptDocument
{
    /// <summary>Raw receipt kind name.</summary>
    public string KindKey { get; init; } = string.Empty;

    /// <summary>Raw nature name.</summary>
    public string NatureKey { get; init; } = string.Empty;

    /// <summary>Display counterparty (client name, or construction beneficiary for a SetApart).</summary>
    public required string Counterparty { get; init; }

    /// <summary>
    /// Raw counterparty kind name. <c>Counterparty</c> holds display text only,
    /// so this is the round-trip anchor through the printing client.
    /// </summary>
    public string? CounterpartyKey { get; init; }

    /// <summary>Raw money movement kind name.</summary>
    public string? MovementLabel { get; init; }

    /// <summary>Display label of the linked property.</summary>
    public required string PropertyLabel { get; init; }

    /// <summary>
    /// Raw property kind name: the round-trip anchor through the printing client
    /// for the key the display label above loses, as CounterpartyKey does for
    /// the counterparty.
    /// </summary>
    public string? PropertyKindKey { get; init; }

    /// <summary>Display worksite name.</summary>
    public string? ProjectName { get; init; }

    /// <summary>Payment means (raw enum name); empty until one is chosen.</summary>
    public string MeansKey { get; init; } = string.Empty;

    /// <summary>Cheque / transfer reference, empty when none.</summary>
    public string Reference { get; init; } = string.Empty;

    /// <summary>Operation date, as a display string.</summary>
    public string Date { get; init; } = string.Empty;

    /// <summary>Object of the deposit.</summary>
    public string? Subject { get; init; }

    /// <summary>Deposit number of the operation.</summary>
    public string? DepositNumber { get; init; }

    /// <summary>Non-binding breakdown.</summary>
    public IReadOnlyList<DocumentLine> Breakdown { get; init; }
        = Array.Empty<DocumentLine>();

    /// <summary>Total received, as a display string.</summary>
    public string Total { get; init; } = string.Empty;

    /// <summary>The amount spelled out in words.</summary>
    public string TotalInWords { get; init; } = string.Empty;
}
