/*
 * Reads, prepares, saves, compares and renders the entry and exit inspections of a lease.
 * PrepareAsync returns the stored inspection of a kind as an editable form, or a new one whose
 * room names come from the entry inspection (for an exit) or from the listing's pieces. SaveAsync
 * writes that form back and replaces all rooms in one unit of work. CompareAsync matches exit
 * rooms against entry rooms by name to list degradations, and BuildAsync turns one inspection into
 * a French document that OpenAsync hands to the output. Every read is a no-tracking query except
 * the one in SaveAsync, whose loaded inspection must be tracked for its edits to be saved.
 */
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Formatting;
using CytaVex.Listings;
using CytaVex.Print.Documents;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Rentals;

/// <summary>The entry and exit inspections of a lease — both for the edit page and for the PDF.
/// A new exit inspection is seeded with the entry's rooms, otherwise with the listing's rooms.</summary>
public class LeaseInspectionService : AppServiceBase, ILeaseInspectionService
{
    private readonly IRepository<LeaseInspection, Guid> _inspections;
    private readonly IRepository<LeaseInspectionRoom, Guid> _rooms;
    private readonly IRepository<Lease, Guid> _leases;
    private readonly IRepository<ListingPiece, Guid> _pieces;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;

    public LeaseInspectionService(
        IRepository<LeaseInspection, Guid> inspections,
        IRepository<LeaseInspectionRoom, Guid> rooms,
        IRepository<Lease, Guid> leases,
        IRepository<ListingPiece, Guid> pieces,
        IUnitOfWork unitOfWork,
        IDocumentRenderer renderer,
        IDocumentOutput output,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _inspections = inspections;
        _rooms = rooms;
        _leases = leases;
        _pieces = pieces;
        _unitOfWork = unitOfWork;
        _renderer = renderer;
        _output = output;
    }

    public async Task<List<LeaseInspectionDto>> GetForLeaseAsync(Guid leaseId)
    {
        // Sorted by the numeric value of Kind, so the order follows the InspectionKind declaration
        // rather than the inspection date.
        var inspections = await _inspections.GetAll().AsNoTracking()
            .Include(i => i.Rooms)
            .Where(i => i.LeaseId == leaseId)
            .OrderBy(i => i.Kind)
            .ToListAsync();

        return inspections.Select(Map).ToList();
    }

    public async Task<SaveLeaseInspectionDto> PrepareAsync(Guid leaseId, InspectionKind kind)
    {
        var lease = await _leases.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(l => l.Id == leaseId)
            ?? throw new AppException("LeaseNotFound");

        // A stored inspection of this kind always wins over seeding, and its rooms keep their ids,
        // conditions, notes and photos.
        var existing = await _inspections.GetAll().AsNoTracking()
            .Include(i => i.Rooms)
            .FirstOrDefaultAsync(i => i.LeaseId == leaseId && i.Kind == kind);

        if (existing is not null)
        {
            var dto = Map(existing);
            return new SaveLeaseInspectionDto
            {
                Id = dto.Id,
                LeaseId = leaseId,
                Kind = kind,
                Date = dto.Date,
                Notes = dto.Notes,
                TenantSigned = dto.TenantSigned,
                LandlordSigned = dto.LandlordSigned,
                Rooms = dto.Rooms,
            };
        }

        var rooms = new List<InspectionRoomDto>();

        if (kind == InspectionKind.Exit)
        {
            // For an exit, only the entry's room names are copied; conditions and notes start at
            // the DTO defaults so each room is judged afresh.
            var entry = await _inspections.GetAll().AsNoTracking()
                .Include(i => i.Rooms)
                .FirstOrDefaultAsync(i => i.LeaseId == leaseId && i.Kind == InspectionKind.Entry);

            if (entry is not null)
            {
                rooms = entry.Rooms.Select(room => new InspectionRoomDto { Name = room.Name }).ToList();
            }
        }

        // The listing's pieces are used when the kind is Entry, when there is no entry inspection,
        // or when the entry has no rooms. A lease without a ListingId yields an empty room list,
        // which SaveAsync rejects until rooms are added.
        if (rooms.Count == 0 && lease.ListingId is { } listingId)
        {
            var pieces = await _pieces.GetAll().AsNoTracking()
                .Where(piece => piece.ListingId == listingId)
                .ToListAsync();

            rooms = pieces.Select(piece => new InspectionRoomDto { Name = piece.Name }).ToList();
        }

        // Unlike the branch above, no Id is carried over here.
        return new SaveLeaseInspectionDto
        {
            LeaseId = leaseId,
            Kind = kind,
            Rooms = rooms,
        };
    }

    public async Task<LeaseInspectionDto> SaveAsync(SaveLeaseInspectionDto input)
    {
        // Both checks run before any database access, so an invalid form changes nothing.
        if (input.Rooms.Count == 0)
        {
            throw new AppException("InspectionNeedsRooms");
        }

        if (input.Rooms.Any(room => string.IsNullOrWhiteSpace(room.Name)))
        {
            throw new AppException("InspectionRoomNeedsName");
        }

        var lease = await _leases.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(l => l.Id == input.LeaseId)
            ?? throw new AppException("LeaseNotFound");

        // An empty Id means create. A non-empty Id that matches no row throws instead of falling
        // back to creating a new inspection. The query is tracked so the field changes below reach
        // SaveChangesAsync.
        var inspection = input.Id == Guid.Empty
            ? null
            : await _inspections.GetAll()
                .Include(i => i.Rooms)
                .FirstOrDefaultAsync(i => i.Id == input.Id)
              ?? throw new AppException("InspectionNotFound");

        ConcurrencyArming.ArmFor(_inspections, inspection, input);

        if (inspection is null)
        {
            // The one-inspection-per-kind check runs only on creation. On an edit, input.Kind is
            // ignored because the stored Kind is never reassigned below.
            var exists = await _inspections.GetAll().AsNoTracking()
                .AnyAsync(i => i.LeaseId == input.LeaseId && i.Kind == input.Kind);

            if (exists)
            {
                throw new AppException("InspectionAlreadyExists");
            }

            inspection = new LeaseInspection
            {
                Id = Guid.NewGuid(),
                CompanyId = lease.CompanyId,
                LeaseId = input.LeaseId,
                Kind = input.Kind,
            };

            await _inspections.InsertAsync(inspection);
        }

        // Only the day is kept, so a date entered with a time of 14:30 is stored at midnight of
        // that day.
        inspection.Date = input.Date.Date;
        inspection.Notes = string.IsNullOrWhiteSpace(input.Notes) ? null : input.Notes.Trim();
        inspection.TenantSigned = input.TenantSigned;
        inspection.LandlordSigned = input.LandlordSigned;

        // Rooms are replaced wholesale rather than matched. Every stored row is deleted and new
        // rows with new ids are inserted, so room ids sent by the client are not kept. ToList
        // copies the collection first, so deletions cannot disturb the loop.
        foreach (var room in inspection.Rooms.ToList())
        {
            await _rooms.DeleteAsync(room);
        }

        var fresh = input.Rooms.Select(room => new LeaseInspectionRoom
        {
            Id = Guid.NewGuid(),
            CompanyId = lease.CompanyId,
            InspectionId = inspection.Id,
            Name = room.Name.Trim(),
            Condition = room.Condition,
            Note = string.IsNullOrWhiteSpace(room.Note) ? null : room.Note.Trim(),
            PhotoFileId = room.PhotoFileId,
        }).ToList();

        foreach (var room in fresh)
        {
            await _rooms.InsertAsync(room);
        }

        // Reassigned so Map returns the new rooms rather than the deleted ones.
        inspection.Rooms = fresh;

        // One save commits the inspection fields, the room deletions and the inserts together.
        await _unitOfWork.SaveChangesAsync();

        return Map(inspection);
    }

    public async Task<List<InspectionDegradationDto>> CompareAsync(Guid leaseId)
    {
        var inspections = await _inspections.GetAll().AsNoTracking()
            .Include(i => i.Rooms)
            .Where(i => i.LeaseId == leaseId)
            .ToListAsync();

        var entry = inspections.FirstOrDefault(i => i.Kind == InspectionKind.Entry);
        var exit = inspections.FirstOrDefault(i => i.Kind == InspectionKind.Exit);

        // Without both an entry and an exit inspection there is nothing to compare, so the result
        // is an empty list.
        if (entry is null || exit is null)
        {
            return [];
        }

        // Each exit room takes the condition of the first entry room whose name matches it
        // case-insensitively under the current culture. An exit room with no match is compared
        // against Good. A room is reported only when its exit condition's enum value is greater
        // than the entry's, so an unchanged condition is never listed. Entry rooms missing from
        // the exit are ignored.
        return exit.Rooms
            .Select(room => new
            {
                Room = room,
                EntryCondition = entry.Rooms
                    .FirstOrDefault(candidate => string.Equals(candidate.Name, room.Name, StringComparison.CurrentCultureIgnoreCase))
                    ?.Condition ?? RoomCondition.Good,
            })
            .Where(pair => pair.Room.Condition > pair.EntryCondition)
            .Select(pair => new InspectionDegradationDto
            {
                Room = pair.Room.Name,
                EntryCondition = pair.EntryCondition,
                ExitCondition = pair.Room.Condition,
                ExitNote = pair.Room.Note,
            })
            .ToList();
    }

    /// <summary>
    /// The document is built in full before being handed to the output, so an unknown id throws
    /// InspectionNotFound and nothing is opened.
    /// </summary>
    public async Task OpenAsync(Guid inspectionId) => await _output.OpenAsync(await BuildAsync(inspectionId));

    public async Task<DocumentResult> BuildAsync(Guid inspectionId)
    {
        var inspection = await _inspections.GetAll().AsNoTracking()
            .Include(i => i.Rooms)
            .FirstOrDefaultAsync(i => i.Id == inspectionId)
            ?? throw new AppException("InspectionNotFound");

        var lease = await _leases.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(l => l.Id == inspection.LeaseId)
            ?? throw new AppException("LeaseNotFound");

        // Any kind other than Entry gets the exit key. Rooms are sorted by name with the default
        // string comparer, and the date goes through FrenchTypography.ShortDate.
        var model = new Print.Documents.LeaseInspection
        {
            KindKey = inspection.Kind == InspectionKind.Entry ? "inspection_entry" : "inspection_exit",
            LeaseNumber = lease.Number,
            PropertyLabel = lease.PropertyLabel,
            TenantName = lease.TenantName,
            Date = FrenchTypography.ShortDate(inspection.Date),
            Rooms = inspection.Rooms
                .OrderBy(room => room.Name)
                .Select(room => new InspectionRoom(room.Name, ConditionKey(room.Condition), room.Note))
                .ToList(),
            Notes = inspection.Notes,
            TenantSigned = inspection.TenantSigned,
            LandlordSigned = inspection.LandlordSigned,
        };

        // The file name joins the lease number with the inspection date written as year-month-day.
        return await _renderer.RenderAsync(
            "lease-inspection",
            model,
            Language.French,
            fileName: $"etat-des-lieux-{lease.Number}-{inspection.Date:yyyy-MM-dd}");
    }

    /// <summary>
    /// Every value other than Good and Fair, including an undefined one, maps to the poor key.
    /// </summary>
    public static string ConditionKey(RoomCondition condition) => condition switch
    {
        RoomCondition.Good => "condition_good",
        RoomCondition.Fair => "condition_fair",
        _ => "condition_poor",
    };

    /// <summary>
    /// Map reads inspection.Rooms, so callers load Rooms with Include first. SaveAsync instead sets
    /// Rooms to the fresh list before calling it.
    /// </summary>
    private static LeaseInspectionDto Map(LeaseInspection inspection) => new()
    {
        Id = inspection.Id,
        RowVersion = inspection.RowVersion,
        LeaseId = inspection.LeaseId,
        Kind = inspection.Kind,
        Date = inspection.Date,
        Notes = inspection.Notes,
        TenantSigned = inspection.TenantSigned,
        LandlordSigned = inspection.LandlordSigned,
        Rooms = inspection.Rooms.Select(room => new InspectionRoomDto
        {
            Id = room.Id,
            Name = room.Name,
            Condition = room.Condition,
            Note = room.Note,
            PhotoFileId = room.PhotoFileId,
        }).ToList(),
    };
}
