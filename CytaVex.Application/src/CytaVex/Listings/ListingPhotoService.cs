using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;
using File = CytaVex.Files.File;

namespace CytaVex.Listings;

/// <summary>
/// Photos of a listing + per-listing order/cover on top of the existing
/// <see cref="Listing.Pictures"/> file-id multi-link.
///
/// <para>Order and cover are kept on <see cref="ListingPhotoOrder"/> rows keyed
/// `(ListingId, FileId)`, not on the shared file.</para>
/// </summary>
public class ListingPhotoService : AppServiceBase, IListingPhotoService
{
    private readonly IRepository<Listing, Guid> _listings;
    private readonly IRepository<File, Guid> _files;
    private readonly IRepository<ListingPhotoOrder, Guid> _orders;
    private readonly IUnitOfWork _unitOfWork;

    public ListingPhotoService(
        IRepository<Listing, Guid> listings,
        IRepository<File, Guid> files,
        IRepository<ListingPhotoOrder, Guid> orders,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _listings = listings;
        _files = files;
        _orders = orders;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Photos of a listing ordered by explicit rank. The display name falls back to the file
    /// name when the picture has none; <c>Content</c> is returned only when
    /// <paramref name="withContent"/> is set.
    /// </summary>
    public async Task<List<ListingPhotoDto>> GetAsync(Guid listingId, bool withContent = false)
    {
        var listing = await _listings.GetAll()
            .AsNoTracking()
            .Include(l => l.Pictures)
            .FirstOrDefaultAsync(l => l.Id == listingId);

        // A missing listing and a listing with no pictures both give an empty list, never an
        // error.
        if (listing?.Pictures is not { Count: > 0 })
        {
            return new List<ListingPhotoDto>();
        }

        var placed = await _orders.GetAll()
            .AsNoTracking()
            .Where(order => order.ListingId == listingId)
            .ToListAsync();

        // Unplaced photos (no order row yet) fall to the end — stable on creation time, then id.
        var rows = listing.Pictures
            .Select(picture =>
            {
                // A linear search per picture, quadratic in the number of photos; a photo with no
                // row is ranked int.MaxValue.
                var order = placed.FirstOrDefault(o => o.FileId == picture.Id);
                return new
                {
                    Picture = picture,
                    Rank = order?.Rank ?? int.MaxValue,
                    IsCover = order?.IsCover ?? false,
                    picture.CreationTime
                };
            })
            .OrderBy(row => row.Rank)
            .ThenBy(row => row.CreationTime)
            .ThenBy(row => row.Picture.Id)
            .ToList();

        // Ranks are renumbered densely from 0 on output, e.g. stored ranks 2,5 plus one unplaced
        // photo come back as 0,1,2.
        var rank = 0;
        return rows
            .Select(row => new ListingPhotoDto
            {
                FileId = row.Picture.Id,
                Name = string.IsNullOrWhiteSpace(row.Picture.Name)
                    ? row.Picture.FileName ?? string.Empty
                    : row.Picture.Name,
                ContentType = row.Picture.ContentType ?? string.Empty,
                Rank = rank++,
                IsCover = row.IsCover,
                Content = withContent ? row.Picture.Content : null
            })
            .ToList();
    }

    /// <summary>
    /// Replace the listing's photo order with the given <c>FileId</c> sequence (every entry must
    /// already be one of <c>Listing.Pictures</c>'s file-ids — <c>AppException("ListingPhotoNotOnListing")</c>).
    /// The existing cover keeps its flag; without one, the new rank-0 photo becomes the cover.
    /// </summary>
    public async Task SetOrderAsync(Guid listingId, IReadOnlyList<Guid> fileIdsInOrder)
    {
        var listing = await _listings.GetAll()
            .AsNoTracking()
            .Include(l => l.Pictures)
            .FirstOrDefaultAsync(l => l.Id == listingId)
            ?? throw new AppException("ListingNotFound");

        var knownFileIds = (listing.Pictures ?? new List<File>())
            .Select(p => p.Id)
            .ToHashSet();
        // Unknown ids are dropped and duplicates collapse to the first occurrence, so [A,B,A]
        // orders as [A,B]; the count check below then rejects any unknown id.
        var wanted = fileIdsInOrder.Where(knownFileIds.Contains).Distinct().ToList();
        if (wanted.Count != fileIdsInOrder.Distinct().Count())
        {
            throw new AppException("ListingPhotoNotOnListing");
        }

        var existing = await _orders.GetAll()
            .Where(order => order.ListingId == listingId)
            .ToListAsync();

        // Drop rows whose photo is not in the new order.
        var cover = existing.FirstOrDefault(o => o.IsCover)?.FileId;
        foreach (var dropped in existing.Where(order => !wanted.Contains(order.FileId)))
        {
            await _orders.DeleteAsync(dropped);
        }

        var rank = 0;
        while (rank < wanted.Count)
        {
            var fileId = wanted[rank];
            var row = existing.FirstOrDefault(o => o.FileId == fileId);
            if (row is null)
            {
                row = new ListingPhotoOrder
                {
                    Id = Guid.NewGuid(),
                    CompanyId = CurrentCompany.CompanyId,
                    ListingId = listingId,
                    FileId = fileId
                };
                await _orders.InsertAsync(row);
            }

            row.Rank = rank;
            // With a cover kept, only that file is flagged; without one, the rank-0 photo becomes
            // cover.
            row.IsCover = cover is { } me ? fileId == me : rank == 0;
            if (row.Id != Guid.Empty && existing.Contains(row))
            {
                // already tracked → in-place update.
                await _orders.UpdateAsync(row);
            }

            rank++;
        }

        // Deletes, inserts and rank updates are all saved in one call.
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Set the explicit cover photo: it moves to the first position and becomes the only
    /// photo of the listing flagged as cover.
    /// </summary>
    public async Task SetCoverAsync(Guid listingId, Guid fileId)
    {
        var listingPhotos = await GetAsync(listingId);
        if (listingPhotos.All(photo => photo.FileId != fileId))
        {
            throw new AppException("ListingPhotoNotOnListing");
        }

        // The chosen file goes first and the others keep their current relative order.
        var order = new List<Guid> { fileId };
        order.AddRange(listingPhotos.Where(photo => photo.FileId != fileId).Select(photo => photo.FileId));

        var existing = await _orders.GetAll()
            .Where(row => row.ListingId == listingId)
            .ToListAsync();
        // The flags are cleared before SetOrderAsync, which reloads the same tracked rows and so
        // finds no cover, putting the flag on rank 0, the chosen file.
        foreach (var row in existing)
        {
            row.IsCover = false;
        }

        await SetOrderAsync(listingId, order);

        // The single explicit cover is that file, and any other photo's flag is cleared.
        var coverRow = await _orders.GetAll()
            .FirstOrDefaultAsync(row => row.ListingId == listingId && row.FileId == fileId);
        if (coverRow is not null)
        {
            coverRow.IsCover = true;
            await _orders.UpdateAsync(coverRow);
        }

        // These rows may have been deleted inside SetOrderAsync; they are still updated from this
        // earlier snapshot.
        foreach (var row in existing.Where(row => row.FileId != fileId))
        {
            row.IsCover = false;
            await _orders.UpdateAsync(row);
        }

        await _unitOfWork.SaveChangesAsync();
    }
}
