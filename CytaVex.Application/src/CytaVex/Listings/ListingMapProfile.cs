using Mapster;

namespace CytaVex.Listings;

/// <summary>
/// Mapster mapping for listings. Convention-only (same member names), two-way.
/// </summary>
public class ListingMapProfile : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        // TwoWays also maps DTO to entity, so any member added to the DTO with the same name as an
        // entity member is copied back on reverse mapping.
        config.NewConfig<Listing, Dtos.ListingDto>()
            .TwoWays();
        config.NewConfig<ListingPiece, Dtos.ListingPieceDto>()
            .TwoWays();
    }
}
