/*
 * Carries the editable fields of a price proposal: client, property, proposed price, notes and a
 * row version for concurrency, with validity as a day count that is 15 unless set.
 */
using CytaVex.Crm;
using CytaVex.Domain;

namespace CytaVex.Sales;

/// <summary>Write model — create or edit a price proposal.</summary>
public sealed class SaveQuoteDto : IHasConcurrencyToken
{
    public byte[] RowVersion { get; set; }
    public Guid Id { get; set; }

    public Guid ClientId { get; set; }

    public PropertyKind PropertyKind { get; set; }
    public Guid PropertyId { get; set; }

    public decimal ProposedPrice { get; set; }
    public int ValidityDays { get; set; } = 15;

    public string? Notes { get; set; }
}
