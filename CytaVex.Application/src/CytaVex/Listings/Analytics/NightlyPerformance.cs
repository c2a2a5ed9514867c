/*
 * Builds the nightly dashboard by walking each night of the inclusive date range for every
 * property. A night counts as offered only while the listing is marketed, and as occupied when a
 * non-cancelled stay covers it. Each occupied night adds that stay's per-night share of its total
 * to the property row, to its calendar month and to its named season. Revenue is rounded only
 * after all nights are summed, and then the rows are sorted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CytaVex.Formatting;

namespace CytaVex.Listings.Analytics;

public static class NightlyPerformance
{
    public static NightlyDashboardDto Compute(
        IReadOnlyList<NightlyPropertyInput> properties,
        IReadOnlyList<NightlyStayInput> stays,
        IReadOnlyList<NightlySeasonInput> seasons,
        DateTime from,
        DateTime to)
    {
        var start = from.Date;
        // Makes the inclusive end exclusive for the loop, so a range whose from and to fall on the
        // same day still covers one night.
        var endExclusive = to.Date.AddDays(1);

        var dashboard = new NightlyDashboardDto
        {
            From = start,
            To = to.Date
        };

        // A to earlier than from returns the dashboard with no rows, so every total is zero.
        if (endExclusive <= start)
        {
            return dashboard;
        }

        var months = new Dictionary<DateTime, NightlyMonthDto>();
        // Seasons from different properties merge by name, ignoring case, so one season name used
        // on two listings feeds a single row.
        var seasonsByName = new Dictionary<string, NightlySeasonDto>(StringComparer.CurrentCultureIgnoreCase);

        foreach (var property in properties)
        {
            var row = new NightlyPropertyDto
            {
                ListingId = property.Id,
                Name = property.Name,
                City = property.City
            };

            var propertyStays = stays.Where(s => s.ListingId == property.Id).ToList();
            var active = propertyStays.Where(s => !s.IsCancelled).ToList();
            var propertySeasons = seasons.Where(s => s.ListingId == property.Id).ToList();

            // Spreads the stay total evenly over its nights, so 300 over 3 nights gives 100 per
            // night. A stay with zero or negative length gets 0. Keys compare by instance, so
            // stays that are equal by value still get their own entries.
            var nightlyRate = active.ToDictionary(stay => stay, stay =>
            {
                var nights = (stay.CheckOut.Date - stay.CheckIn.Date).Days;
                return nights > 0 ? stay.Total / nights : 0m;
            }, ReferenceEqualityComparer.Instance);

            for (var night = start; night < endExclusive; night = night.AddDays(1))
            {
                // Unmarketed nights count nowhere, including the month and season rows.
                if (!ListingAvailability.IsMarketed(night, property.MarketedFrom, property.MarketedTo))
                {
                    continue;
                }

                row.NightsOffered++;

                // Month rows are shared by all properties and keyed by the first day of the month.
                var monthKey = new DateTime(night.Year, night.Month, 1);
                if (!months.TryGetValue(monthKey, out var month))
                {
                    month = new NightlyMonthDto
                    {
                        Month = monthKey,
                        Label = Capitalise(monthKey.ToString("MMMM yyyy", FrenchTypography.French))
                    };
                    months[monthKey] = month;
                }
                month.NightsOffered++;

                // A season covers its From day up to but not including its To day. If seasons
                // overlap, the first match wins.
                var seasonName = propertySeasons.FirstOrDefault(s => night >= s.From.Date && night < s.To.Date)?.Name;
                NightlySeasonDto? seasonRow = null;
                if (!string.IsNullOrWhiteSpace(seasonName))
                {
                    if (!seasonsByName.TryGetValue(seasonName, out seasonRow))
                    {
                        seasonRow = new NightlySeasonDto { Name = seasonName };
                        seasonsByName[seasonName] = seasonRow;
                    }
                    seasonRow.NightsOffered++;
                }

                // Only the first covering stay counts, so overlapping stays never double a night.
                // The check-out day itself is not occupied.
                var stay = active.FirstOrDefault(s => night >= s.CheckIn.Date && night < s.CheckOut.Date);
                if (stay is not null)
                {
                    var rate = nightlyRate[stay];
                    row.NightsOccupied++;
                    row.Revenue += rate;
                    month.NightsOccupied++;
                    month.Revenue += rate;
                    if (seasonRow is not null)
                    {
                        seasonRow.NightsOccupied++;
                        seasonRow.Revenue += rate;
                    }
                }
            }

            // Counts every stay that overlaps the range at all, even though revenue only includes
            // the nights inside it.
            row.StayCount = active.Count(s =>
                s.CheckIn.Date < endExclusive && s.CheckOut.Date > start);

            var cancelled = propertyStays
                .Where(s => s.IsCancelled && s.CheckIn.Date < endExclusive && s.CheckOut.Date > start)
                .ToList();
            row.CancelledCount = cancelled.Count;
            // Uses the whole cancelled total, not a share limited to the range.
            row.CancelledValue = cancelled.Sum(s => s.Total);

            // Rounding after summing keeps the fractions of a rate such as 100/3 from adding up
            // error on each night.
            row.Revenue = Math.Round(row.Revenue, 2, MidpointRounding.AwayFromZero);
            dashboard.Properties.Add(row);
        }

        foreach (var month in months.Values)
        {
            month.Revenue = Math.Round(month.Revenue, 2, MidpointRounding.AwayFromZero);
        }

        foreach (var season in seasonsByName.Values)
        {
            season.Revenue = Math.Round(season.Revenue, 2, MidpointRounding.AwayFromZero);
        }

        dashboard.Months = months.Values.OrderBy(m => m.Month).ToList();
        dashboard.Seasons = seasonsByName.Values.OrderByDescending(s => s.NightsOccupied).ToList();
        // Properties with no occupancy sort last through the -1. Ties are broken by higher
        // revenue.
        dashboard.Properties = dashboard.Properties
            .OrderByDescending(p => p.OccupancyPercent ?? -1)
            .ThenByDescending(p => p.Revenue)
            .ToList();

        return dashboard;
    }

    /// <summary>
    /// Uppercases only the first letter under French culture, because that culture formats month
    /// names in lower case. An empty string is returned as it is.
    /// </summary>
    private static string Capitalise(string value) =>
        value.Length == 0 ? value : char.ToUpper(value[0], FrenchTypography.French) + value[1..];
}
