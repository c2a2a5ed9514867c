/*
 * Holds per-property, monthly and seasonal night figures for one date range, and works out every
 * dashboard total on read by summing Properties, so the totals always match the current list.
 * Occupancy is occupied nights over offered nights as a percentage. Busiest and Quietest ignore
 * properties flagged as not marketed. The fullest and emptiest seasons ignore seasons with no
 * offered nights.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CytaVex.Listings.Analytics;

public sealed class NightlyDashboardDto
{
    public DateTime From { get; set; }

    public DateTime To { get; set; }

    public int NightsOffered => Properties.Sum(p => p.NightsOffered);

    public int NightsOccupied => Properties.Sum(p => p.NightsOccupied);

    /// <summary>
    /// Rounded to one decimal, so 7 occupied of 30 offered gives 23.3. It is null rather than zero
    /// when nothing was offered.
    /// </summary>
    public decimal? OccupancyPercent =>
        NightsOffered == 0 ? null : Math.Round((decimal) NightsOccupied / NightsOffered * 100m, 1);

    public decimal Revenue => Properties.Sum(p => p.Revenue);

    public int StayCount => Properties.Sum(p => p.StayCount);

    public int CancelledCount => Properties.Sum(p => p.CancelledCount);

    public decimal CancelledValue => Properties.Sum(p => p.CancelledValue);

    public List<NightlyPropertyDto> Properties { get; set; } = new();

    public List<NightlyMonthDto> Months { get; set; } = new();

    public List<NightlySeasonDto> Seasons { get; set; } = new();

    /// <summary>
    /// LINQ ordering is stable, so when occupancy ties, the property earlier in Properties wins.
    /// </summary>
    public NightlyPropertyDto? Busiest =>
        Properties.Where(p => !p.WasNotMarketed).OrderByDescending(p => p.OccupancyPercent).FirstOrDefault();

    public NightlyPropertyDto? Quietest =>
        Properties.Where(p => !p.WasNotMarketed).OrderBy(p => p.OccupancyPercent).FirstOrDefault();

    public NightlySeasonDto? FullestSeason =>
        Seasons.Where(s => s.NightsOffered > 0).OrderByDescending(s => s.OccupancyPercent).FirstOrDefault();

    public NightlySeasonDto? EmptiestSeason =>
        Seasons.Where(s => s.NightsOffered > 0).OrderBy(s => s.OccupancyPercent).FirstOrDefault();

    public bool IsEmpty => Properties.Count == 0;
}
