/*
 * Application service for property listings that extends the generic CRUD base with rule checks on
 * create and update, a filtered and paged search, a detail read with pieces and client, a
 * transactional delete, and gallery picture operations. Create and update both run Validate first;
 * update also compares the stored row with the input and queries the lease and rent repositories
 * before the base update runs. MapToEntity keeps the pieces and pictures out of the generic
 * update, so pictures change only through the gallery methods, each of which loads the listing
 * with its pictures, edits the collection and saves through the unit of work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CytaVex.Domain;
using CytaVex.Files;
using CytaVex.Lists;
using CytaVex.Listings.Dtos;
using CytaVex.Rentals;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Listings;

public class ListingAppService : CrudAppServiceBase<Listing, ListingDto, Guid, ListingDto, ListingDto>, IListingAppService
{
    /// <summary>
    /// Pieces repository, used only by DeleteAsync to remove a listing's pieces before the listing
    /// itself.
    /// </summary>
    private readonly IRepository<ListingPiece, Guid> _listingPieceRepository;
    /// <summary>
    /// Leases and rents are only read here, to decide whether kind or management mode may still
    /// change.
    /// </summary>
    private readonly IRepository<Lease, Guid> _leases;
    private readonly IRepository<LeaseRent, Guid> _rents;

    public ListingAppService(
        IRepository<Listing, Guid> repository,
        IRepository<ListingPiece, Guid> listingPieceRepository,
        IRepository<Lease, Guid> leases,
        IRepository<LeaseRent, Guid> rents,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(repository, unitOfWork, currentUser, currentCompany)
    {
        _listingPieceRepository = listingPieceRepository;
        _leases = leases;
        _rents = rents;
    }

    public override async Task<ListingDto> CreateAsync(ListingDto input)
    {
        // Reject contradictory announcements (a day-rental offer with no price,
        // or a window that ends before it starts) before they are persisted.
        Validate(input);
        return await base.CreateAsync(input);
    }

    public override async Task UpdateAsync(ListingDto input)
    {
        Validate(input);

        // Once any lease is attached to the announcement, its transaction kind
        // can no longer change.
        var existing = await Repository.GetAll().AsNoTracking().FirstOrDefaultAsync(l => l.Id == input.Id);
        // HasHistoryAsync is queried only when the kind actually differs, because && stops at the
        // first false operand.
        if (existing != null && existing.Kind != input.Kind && await HasHistoryAsync(input.Id))
        {
            throw new AppException("ListingKindLockedByHistory");
        }

        // Switching the management mode is locked once any rent has been paid
        // against the announcement's leases.
        if (existing != null && existing.ManagementMode != input.ManagementMode
            && await HasCollectedRentAsync(input.Id))
        {
            throw new AppException("ListingManagementModeLockedByCollection");
        }

        await base.UpdateAsync(input);
    }

    /// <summary>
    /// Whether any rent across the announcement's leases has a paid amount.
    /// </summary>
    private async Task<bool> HasCollectedRentAsync(Guid listingId)
    {
        // Lease ids are fetched first so the rent query can filter on them with Contains.
        var leaseIds = await _leases.GetAll().AsNoTracking()
            .Where(l => l.ListingId == listingId).Select(l => l.Id).ToListAsync();
        // With no leases there can be no rent, so the second query is skipped.
        if (leaseIds.Count == 0) return false;
        return await _rents.GetAll().AsNoTracking()
            .AnyAsync(r => leaseIds.Contains(r.LeaseId) && (r.PaidAmount > 0));
    }

    /// <summary>
    /// The rooms and the pictures are saved apart (their own service, the gallery), so an update
    /// leaves the ones the listing holds as they are.
    /// </summary>
    protected override void MapToEntity(ListingDto updateInput, Listing entity)
    {
        // Captures the current collection references before the base mapping can overwrite them,
        // then puts the same instances back.
        var (pieces, pictures) = (entity.Pieces, entity.Pictures);
        base.MapToEntity(updateInput, entity);
        (entity.Pieces, entity.Pictures) = (pieces, pictures);
    }

    /// <summary>
    /// Any lease at all counts as history, whatever its state or payments.
    /// </summary>
    private async Task<bool> HasHistoryAsync(Guid listingId) =>
        await _leases.GetAll().AsNoTracking().AnyAsync(l => l.ListingId == listingId);

    private static void Validate(ListingDto input)
    {
        // The pattern "is not (> 0)" also matches null, so a day rental with no price or a price
        // of 0 throws.
        if (input.Kind == ListingKindType.RentByDay && input.RentByDayPrice is not (> 0))
        {
            throw new AppException("ListingDayPriceRequired");
        }

        // Checked only when both dates are set; equal dates are rejected too, since from >= to
        // holds when they match.
        if (input.RentFromDate is { } from && input.RentToDate is { } to && from >= to)
        {
            throw new AppException("ListingWindowInverted");
        }
    }

    /// <summary>
    /// Built once and shared by every call; Apply receives the paged input along with the query.
    /// </summary>
    private static readonly SortKeyMap<Listing> Order = SortKeyMap<Listing>
        .KeyedBy("Added", listing => listing.Id)
        .DescendingByDefault()
        .Add("Added", listing => listing.CreationTime)
        .Add("Name", listing => listing.Name)
        .Add("City", listing => listing.City)
        .Add("Type", listing => listing.Type)
        .Add("Transaction", listing => listing.Kind)
        .Add("Surface", listing => listing.Size);

    public async Task<PagedResultDto<ListingDto>> GetAllListingsWithNoIncludeAsync(PagedListingsDto input)
    {
        var query = Repository.GetAll();

        // Each filter is applied only when given; enums are compared as nullable ints, so Type 2
        // matches only rows whose Type is 2.
        if (input.Type != null)
        {
            query = query.Where(l => (int?)l.Type == (int?)input.Type);
        }

        if (input.Kind != null)
        {
            query = query.Where(l => (int?)l.Kind == (int?)input.Kind);
        }

        if (input.Availability != null)
        {
            query = query.Where(l => (int?)l.Availability == (int?)input.Availability);
        }

        if (input.Condition != null)
        {
            query = query.Where(l => (int?)l.Condition == (int?)input.Condition);
        }

        if (!string.IsNullOrWhiteSpace(input.Search))
        {
            // Trimmed and lowercased, so "  Paris " matches "paris" in the name, the address or a
            // non-null city.
            var searchText = input.Search.Trim().ToLower();

            query = query.Where(l =>
                l.Name.ToLower().Contains(searchText)
                || l.Address.ToLower().Contains(searchText)
                || (l.City != null && l.City.ToLower().Contains(searchText)));
        }

        // Counted before paging, so totalCount is the full filtered total, not the size of the
        // returned page.
        var totalCount = await query.CountAsync();

        // Skip and Take come after ordering; for example SkipCount 20 and MaxResultCount 10 give
        // rows 21 to 30.
        var rows = await Order.Apply(query, input)
            .Skip(input.SkipCount)
            .Take(input.MaxResultCount)
            .ToListAsync();

        return new PagedResultDto<ListingDto>(totalCount, ObjectMapper.Map<List<ListingDto>>(rows));
    }

    public async Task<ListingDto> GetListingWithPiecesIncludedAsync(Guid id)
    {
        // Read-only detail view: untracked, with the pieces and the client loaded; an unknown id
        // throws.
        var listing = await Repository.GetAll().AsNoTracking()
            .Include(c => c.Pieces).Include(c => c.Client).FirstOrDefaultAsync(c => c.Id == id);

        if (listing == null)
        {
            throw new AppException("Listing not found");
        }

        return ObjectMapper.Map<ListingDto>(listing);
    }

    public async Task<bool> DeleteAsync(Guid id)
    {
        // Loaded tracked with its pieces so both can be removed in the same context.
        var listing = await Repository.GetAll().Include(c => c.Pieces).FirstOrDefaultAsync(c => c.Id == id);

        if (listing == null)
        {
            throw new AppException("Listing not found");
        }

        // Until CommitAsync runs, neither save is committed; an exception on the way disposes the
        // transaction uncommitted.
        await using var transaction = await UnitOfWork.BeginTransactionAsync();

        if (listing.Pieces?.Any() == true)
        {
            _listingPieceRepository.RemoveRange(listing.Pieces);
        }

        // Piece removals are saved before the listing row is deleted, both inside the one
        // transaction.
        await UnitOfWork.SaveChangesAsync();
        await Repository.DeleteAsync(listing);
        await UnitOfWork.SaveChangesAsync();
        await transaction.CommitAsync();
        return true;
    }

    public async Task<List<File>> GetPicturesAsync(Guid listingId)
    {
        var listing = await Repository.GetAll()
            .Include(c => c.Pictures)
            .FirstOrDefaultAsync(c => c.Id == listingId);

        if (listing == null)
        {
            throw new AppException("Listing not found");
        }

        // A null collection is returned as an empty list, so callers never receive null.
        return listing.Pictures ?? new List<File>();
    }

    public async Task AddPicturesInBulkToGalleryAsync(Guid listingId, List<File> files)
    {
        var listing = await Repository.GetAll()
            .Include(a => a.Pictures)
            .FirstOrDefaultAsync(a => a.Id == listingId);
        if (listing == null)
        {
            throw new Exception("Listing not found");
        }

        // A null collection is replaced by a new list so that AddRange has a target.
        if (listing.Pictures == null)
        {
            listing.Pictures = new List<File>();
        }

        listing.Pictures.AddRange(files);

        // The update and the save together persist the grown collection; with an empty files list
        // nothing is added.
        await Repository.UpdateAsync(listing);
        await UnitOfWork.SaveChangesAsync();
    }

    public async Task AddPictureInGalleryAsync(Guid listingId, File file)
    {
        var listing = await Repository.GetAll()
            .Include(a => a.Pictures)
            .FirstOrDefaultAsync(a => a.Id == listingId);

        if (listing == null)
        {
            throw new Exception("Listing not found");
        }

        if (listing.Pictures == null)
        {
            listing.Pictures = new List<File>();
        }

        // Single-file form of the bulk add, with the same not-found and null-collection handling.
        listing.Pictures.Add(file);
        await Repository.UpdateAsync(listing);
        await UnitOfWork.SaveChangesAsync();
    }

    public async Task RemovePictureFromGalleryAsync(Guid listingId, Guid fileId)
    {
        var listing = await Repository.GetAll()
            .Include(a => a.Pictures)
            .FirstOrDefaultAsync(a => a.Id == listingId);

        // A missing listing or a file id that is not in its pictures gives null, and the call
        // returns without saving.
        var fileToRemove = listing?.Pictures?.FirstOrDefault(f => f.Id == fileId);
        if (fileToRemove != null)
        {
            // The null-forgiving operator holds because a found file implies a loaded listing.
            listing!.Pictures.Remove(fileToRemove);
            await Repository.UpdateAsync(listing);
            await UnitOfWork.SaveChangesAsync();
        }
    }
}
