/*
 * Holds a stay note for printing, with every value except NightCount already formatted as text and
 * the nights as a list of StayNight. The dates, totals, issue date and nights list start empty
 * rather than null. Number, GuestName, ListingName, NegotiatedAdjustment, AlreadyPaid and
 * DepositExpected have no default.
 */
namespace CytaVex.Print.Documents;

public sealed class StayNote
{
    public string Number { get; init; }
    public string GuestName { get; init; }
    public string ListingName { get; init; }
    public string CheckIn { get; init; } = string.Empty;
    public string CheckOut { get; init; } = string.Empty;
    public string NegotiatedAdjustment { get; init; }
    public IReadOnlyList<StayNight> Nights { get; init; } = Array.Empty<StayNight>();
    public string TotalKey { get; init; } = string.Empty;
    public string Total { get; init; } = string.Empty;
    public string Remaining { get; init; } = string.Empty;
    public int NightCount { get; init; }
    public string AlreadyPaid { get; init; }
    public string DepositExpected { get; init; }
    public string IssuedOn { get; init; } = string.Empty;
}
