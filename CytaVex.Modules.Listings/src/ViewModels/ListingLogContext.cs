/*
 * Pairs a listing with the kind of log entry being recorded for it.
 */
namespace CytaVex.Modules.Listings.ViewModels;

public sealed record ListingLogContext(CytaVex.Listings.Dtos.ListingDto Listing, ListingLogKind Kind);
