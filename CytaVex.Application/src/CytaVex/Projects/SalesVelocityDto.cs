namespace CytaVex.Projects;

/// <summary>
/// Sales velocity and sell-out projection for one project (or a group of
/// them, read as one pace): with the remaining availability and the recent pace
/// we can answer "at this rate, when is the last unit sold?".
/// </summary>
public sealed class SalesVelocityDto
{
    /// <summary>Every non-deleted unit of the scope (the denominator's anchor).</summary>
    public int UnitsTotal { get; set; }

    /// <summary>Units still on sale — the remaining availability the projection runs over.</summary>
    public int UnitsAvailable { get; set; }

    /// <summary>Units currently reserved (excluded from the pace).</summary>
    public int UnitsBooked { get; set; }

    /// <summary>Units sold — the pace's evidence.</summary>
    public int UnitsSold { get; set; }

    /// <summary>Date of the first dated sale (null when no unit carries a sale date).</summary>
    public DateTime? FirstSaleDate { get; set; }

    /// <summary>Date of the most recent dated sale.</summary>
    public DateTime? LastSaleDate { get; set; }

    /// <summary>
    /// Sales per month over the observation window (at most the last
    /// <see cref="SalesVelocity.WindowMonthsMax"/> months of the project's life):
    /// dated sales in the window, divided by its length. Zero when no unit has a
    /// known sale date.
    /// </summary>
    public decimal SalesPerMonth { get; set; }

    /// <summary>Length of the observation window the rate is computed over, in months (1 decimal).</summary>
    public decimal WindowMonths { get; set; }

    /// <summary>
    /// Average days from reservation to sale over the units that carry both stamps
    /// (null when none — a project sold without a booking step has no such figure).
    /// </summary>
    public double? AverageReservationToSaleDays { get; set; }

    /// <summary>How many units the reservation-to-sale average covers.</summary>
    public int ReservationToSaleSample { get; set; }

    /// <summary>
    /// Projected months until every currently-available unit is sold at the recent
    /// pace (null when the pace is zero and some units are left). Zero when nothing
    /// is left to sell.
    /// </summary>
    public decimal? MonthsToSellOut { get; set; }

    /// <summary>The same projection as a date (null when the pace is zero). Zero months leaves it today.</summary>
    public DateTime? ProjectedSellOutDate { get; set; }

    /// <summary>Whether there is any sales history to project from.</summary>
    public bool HasData => DatedSales > 0 || ReservationToSaleSample > 0;

    /// <summary>How many units carry a sale date.</summary>
    public int DatedSales { get; set; }
}
