/*
 * Immutable records that pass listing, season or booking data and refresh callbacks into editors;
 * a null Edit makes the season editor create a new season.
 */
using CytaVex.Listings;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Modules.Listings.ViewModels;

public sealed record RateOverviewContext(Guid ListingId, List<ListingRateSeasonDto> Seasons, Func<Task> RefreshAsync, bool IsActive);
public sealed record SeasonEditorContext(Guid ListingId, ListingRateSeasonDto? Edit, Func<Task> RefreshAsync);
public sealed record BookingDetailContext(Guid BookingId);
