/*
 * Wraps one nightly property record for the occupancy table. It turns the record's fields into
 * display strings using localized resource keys, number formatters and a pluralizer, and adds a
 * resource key for the occupancy cell's brush. Each property reads the wrapped record every time
 * it is accessed, so nothing is cached. The brush is green at 70 or more, gold from 35 up to 70,
 * red below 35, and gray when occupancy is missing.
 */
using System;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Listings.Analytics;
using CytaVex.Formatting;

namespace CytaVex.Modules.Listings.ViewModels
{
    // ═══ Nuitées ═════════════════════════════════════════════════════════════

    /// <summary>One property row for the nightly occupancy table — a thin wrapper over
    /// <see cref="NightlyPropertyDto"/> that adds display strings and a traffic-light brush.</summary>
    public sealed class NightlyRow
    {
        public NightlyRow(NightlyPropertyDto dto) => Dto = dto;

        public NightlyPropertyDto Dto { get; }
        public Guid ListingId => Dto.ListingId;
        public string Name => Dto.Name;
        public string City => Dto.City;
        public string OccupancyText => Dto.OccupancyPercent is { } p ? FrenchTypography.PercentCompact(p) : "—";
        /// <summary>
        /// Missing occupancy becomes 0 here, unlike the dash used in the text, so a numeric binding
        /// still gets a value.
        /// </summary>
        public double OccupancyValue => (double)(Dto.OccupancyPercent ?? 0);
        /// <summary>
        /// Occupied nights fill placeholder 0 of the localized format and offered nights fill
        /// placeholder 1.
        /// </summary>
        public string NightsText => Dto.WasNotMarketed
            ? LanguageLocalizer.Instance["NightlyNotMarketed"]
            : string.Format(LanguageLocalizer.Instance["NightlyNightsFormat"], Dto.NightsOccupied, Dto.NightsOffered);
        public string RevenueText => Money.Format(Dto.Revenue);
        public string AverageNightText => Dto.AverageNightRate is { } r ? Money.Format(r) : "—";
        public string PerOfferedNightText => Dto.RevenuePerOfferedNight is { } r ? Money.Format(r) : "—";
        public string StaysText => Plural.Sentence(Dto.StayCount, "NightlyStayOne", "NightlyStayMany");

        /// <summary>
        /// For example, two cancellations give the plural sentence, then " · ", then the formatted
        /// cancelled amount.
        /// </summary>
        public string CancelledText => Dto.CancelledCount == 0
            ? "—"
            : Plural.Sentence(Dto.CancelledCount, "NightlyCancelledOne", "NightlyCancelledMany") + " · " + Money.Format(Dto.CancelledValue);
        public bool HasCancellations => Dto.CancelledCount > 0;
        public bool WasNotMarketed => Dto.WasNotMarketed;

        /// <summary>The traffic-light brush for the occupancy cell, as a resource key.</summary>
        public string OccupancyBrushKey => Dto.OccupancyPercent switch
        {
            { } p when p >= 70 => "GreenBrush",
            { } p when p >= 35 => "GoldBrush",
            null => "GrayBrush",
            _ => "RedBrush",
        };
    }
}
