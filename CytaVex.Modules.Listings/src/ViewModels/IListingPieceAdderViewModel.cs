using CytaVex.Listings.Dtos;

namespace CytaVex.Modules.Listings.ViewModels;

/// <summary>What a piece editor (<see cref="Models.ListingPieceModel"/>) is opened from: the listing its pieces belong to.</summary>
public interface IListingPieceAdderViewModel
{
    ListingDto ListingDto { get; }
}
