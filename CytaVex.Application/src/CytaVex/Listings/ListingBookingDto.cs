/*
 * Carries a short-stay booking and a listing's rate seasons as plain data-transfer objects with no
 * logic of their own. The booking exposes its RowVersion through IHasConcurrencyToken. The two
 * season classes take their Id from EntityDto<Guid> and declare the same six fields.
 */
using CytaVex.Domain;

namespace CytaVex.Listings;

public sealed class ListingBookingDto : IHasConcurrencyToken
{
    public byte[]? RowVersion { get; set; }
    public Guid Id { get; set; }
    public Guid ListingId { get; set; }
    public Guid ClientId { get; set; }
    public DateTime CheckIn { get; set; }
    public DateTime CheckOut { get; set; }
    public int Nights { get; set; }
    public decimal NightlyRate { get; set; }
    /// <summary>
    /// Total, Remaining and the other amounts are stored exactly as set. The class does not derive
    /// them from Nights, NightlyRate or PaidAmount, so whoever fills it must keep them consistent.
    /// </summary>
    public decimal Total { get; set; }
    public ListingBookingStatus Status { get; set; }
    public string? CancelReason { get; set; }
    public string Number { get; set; } = string.Empty;
    public string ListingName { get; set; } = string.Empty;
    public string ClientName { get; set; } = string.Empty;
    public decimal DepositAmount { get; set; }
    public decimal PaidAmount { get; set; }
    public decimal Remaining { get; set; }
    public decimal RetainedAmount { get; set; }
    public decimal RefundedAmount { get; set; }
}

/// <summary>A rate season of a short-stay listing.</summary>
public class ListingRateSeasonDto : EntityDto<Guid>
{
    public Guid ListingId { get; set; }
    public string Name { get; set; } = string.Empty;
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public decimal NightlyRate { get; set; }
    public int? MinimumNights { get; set; }
}

/// <summary>Creates (empty Id) or updates a rate season.</summary>
public class SaveListingRateSeasonDto : EntityDto<Guid>
{
    public Guid ListingId { get; set; }
    public string Name { get; set; } = string.Empty;
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public decimal NightlyRate { get; set; }
    public int? MinimumNights { get; set; }
}
