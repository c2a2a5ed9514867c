using System;
using CytaVex.Listings;

namespace CytaVex.Modules.Listings.ViewModels;

/// <summary>
/// Immutable request used to open the booking editor.
/// </summary>
/// <param name="Edit">
/// The booking being edited, if any.
/// </param>
/// <param name="PrefilledListingId">
/// Optional listing to preselect.
/// </param>
/// <param name="PrefilledCheckIn">
/// Optional check-in date to preselect.
/// </param>
public sealed record BookingEditorContext(
    ListingBookingDto? Edit = null,
    Guid? PrefilledListingId = null,
    DateTime? PrefilledCheckIn = null);
