/*
 * Contract for listing records: fetch one by id or a page, create, update and delete them, and
 * manage the photo gallery attached to a listing. Only create, update and delete carry a
 * permission name here; reads and gallery calls declare none.
 */
using CytaVex.Authorization;
using CytaVex.Domain;
using CytaVex.Files;
using CytaVex.Listings.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Listings;

public interface IListingAppService
{
    Task<ListingDto> GetAsync(Guid id);
    Task<PagedResultDto<ListingDto>> GetAllAsync(PagedInputDto input);
    [RequiresPermission("Permissions.Listings.Listings.Create")]
    Task<ListingDto> CreateAsync(ListingDto input);
    [RequiresPermission("Permissions.Listings.Listings.Update")]
    Task UpdateAsync(ListingDto input);
    Task<PagedResultDto<ListingDto>> GetAllListingsWithNoIncludeAsync(PagedListingsDto input);
    Task<ListingDto> GetListingWithPiecesIncludedAsync(Guid id);
    [RequiresPermission("Permissions.Listings.Listings.Delete")]
    Task<bool> DeleteAsync(Guid id);

    // Galerie des photos (partagée vitrine + espace académie)
    Task<List<File>> GetPicturesAsync(Guid listingId);
    /// <summary>
    /// Both add methods take whole File objects, while removal names the picture only by its file
    /// id within the given listing.
    /// </summary>
    Task AddPicturesInBulkToGalleryAsync(Guid listingId, List<File> files);
    Task AddPictureInGalleryAsync(Guid listingId, File file);
    Task RemovePictureFromGalleryAsync(Guid listingId, Guid fileId);
}
