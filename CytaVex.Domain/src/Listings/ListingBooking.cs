using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Clients;
using CytaVex.Company;

namespace CytaVex.Listings;

[Table("ListingBookings", Schema = "listings")]
public class ListingBooking : CompanyEntityBase<Guid>
{
    public Guid ListingId { get; set; }

    [ForeignKey(nameof(ListingId))]
    public virtual Listing? Listing { get; set; }

    public Guid ClientId { get; set; }

    [ForeignKey(nameof(ClientId))]
    public virtual Client? Client { get; set; }

    [MaxLength(32)]
    public string Number { get; set; } = string.Empty;

    [MaxLength(200)]
    public string ClientName { get; set; } = string.Empty;

    /// <summary>
    /// Day-level and inclusive: the guest is there on arrival. Check-out day is free again, which
    /// is what allows one stay to end where the next begins.
    /// </summary>
    public DateTime CheckIn { get; set; }

    /// <summary>Day-level and exclusive: the guest has left by then.</summary>
    public DateTime CheckOut { get; set; }

    public decimal NightlyRate { get; set; }

    public decimal Total { get; set; }

    public decimal DepositAmount { get; set; }

    /// <summary>Cash collected so far.</summary>
    public decimal PaidAmount { get; set; }

    public DateTime? LastPaymentAt { get; set; }

    public Guid? CashierId { get; set; }

    /// <summary>Kept on a cancellation made inside the notice window.</summary>
    public decimal RetainedAmount { get; set; }

    public decimal RefundedAmount { get; set; }

    public ListingBookingStatus Status { get; set; }

    public DateTime? CancelledAt { get; set; }

    [MaxLength(500)]
    public string? CancelReason { get; set; }

    [NotMapped]
    public int Nights => NightsBetween(CheckIn, CheckOut);

    /// <summary>
    /// Clamped at zero, so an overpayment never shows as a negative balance.
    /// </summary>
    [NotMapped]
    public decimal Remaining => Math.Max(0m, Total - PaidAmount);

    /// <summary>
    /// Every non-cancelled status still holds the dates.
    /// </summary>
    [NotMapped]
    public bool Holds => Status != ListingBookingStatus.Cancelled;

    /// <summary>
    /// Half-open day intervals: [1,3) and [3,5) do not overlap, but [1,4) and [3,5) do.
    /// </summary>
    public static bool Overlaps(DateTime aIn, DateTime aOut, DateTime bIn, DateTime bOut) =>
        aIn.Date < bOut.Date && bIn.Date < aOut.Date;

    /// <summary>
    /// The check-out day itself is not a covered night.
    /// </summary>
    public static bool CoversNight(DateTime checkIn, DateTime checkOut, DateTime night) =>
        night.Date >= checkIn.Date && night.Date < checkOut.Date;

    /// <summary>
    /// Time of day is dropped first, so 1st 18:00 to 3rd 09:00 gives 2 nights.
    /// </summary>
    private static int NightsBetween(DateTime from, DateTime to) => (to.Date - from.Date).Days;
}
