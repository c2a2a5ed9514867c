using CytaVex.Files;
using CytaVex.Listings.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Listings;

public interface IListingPieceService
{
    /// <summary>
    /// Pictures of a single piece; use GetPicturesByPieceAsync for a whole listing to avoid one
    /// call per piece.
    /// </summary>
    Task<List<File>> GetPicturesAsync(Guid listingPieceId);

    /// <summary>Toutes les pièces du listing avec un petit aperçu — un seul aller-retour.</summary>
    Task<List<ListingPieceCardDto>> GetCardsAsync(Guid listingId);

    /// <summary>Toutes les photos du listing, regroupées par pièce — un seul aller-retour.
    /// Pour l'espace d'édition (nombre de photos et vignettes par pièce) : on ne reboucle pas
    /// pièce par pièce coté client.</summary>
    Task<List<ListingPiecePicturesDto>> GetPicturesByPieceAsync(Guid listingId);

    /// <summary>
    /// Adds many files to a piece gallery in one call.
    /// </summary>
    Task AddPicturesInBulkToGalleryAsync(Guid listingPieceId, List<File> files);
    Task AddPictureInGalleryAsync(Guid listingPieceId, File file);
    Task RemovePictureFromGalleryAsync(Guid listingPieceId, Guid fileId);

    /// <summary>
    /// CRUD for a single piece; its pictures go through the gallery methods above.
    /// </summary>
    Task<ListingPieceDto> GetAsync(Guid id);
    Task<ListingPieceDto> CreateAsync(ListingPieceDto input);
    Task UpdateAsync(ListingPieceDto input);
    Task DeleteAsync(Guid id);
}
