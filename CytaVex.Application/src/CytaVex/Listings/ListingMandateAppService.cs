using CytaVex.Clients;
using CytaVex.Domain;
using CytaVex.Infrastructure;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Listings;

/// <summary>
/// Listing mandate lifecycle (history, current mandate, create/update, termination, expiring soon).
///
/// <para><b>ક્યારેય hard delete નહીં</b>: termination only sets <c>TerminatedAt</c> and a reason.
/// `SaveAsync` update પણ ConcurrencyArming.ArmFor દ્વારા concurrency check arm કરે છે.</para>
/// </summary>
public class ListingMandateAppService : AppServiceBase, IListingMandateAppService
{
    /// <summary>
    /// Default "expiring soon" horizon in days. Also drives <c>IsExpiringSoon</c> on the mapped DTO.
    /// </summary>
    public const int DefaultExpiryWarningDays = 60;

    private readonly IRepository<ListingMandate, Guid> _mandates;
    private readonly IRepository<Listing, Guid> _listings;
    private readonly IRepository<Client, Guid> _clients;
    private readonly INumberSequenceService _numbers;
    private readonly IUnitOfWork _unitOfWork;

    public ListingMandateAppService(
        IRepository<ListingMandate, Guid> mandates,
        IRepository<Listing, Guid> listings,
        IRepository<Client, Guid> clients,
        INumberSequenceService numbers,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _mandates = mandates;
        _listings = listings;
        _clients = clients;
        _numbers = numbers;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Listing mandate ઇતિહાસ (StartDate desc). NoTracking read-only.
    /// </summary>
    public async Task<List<ListingMandateDto>> GetForListingAsync(Guid listingId)
    {
        // Mandates come back newest start first, so index 0 is the latest mandate whether or not
        // it is still current.
        var rows = await _mandates.GetAll()
            .AsNoTracking()
            .Include(m => m.Listing)
            .Where(m => m.ListingId == listingId)
            .OrderByDescending(m => m.StartDate)
            .ToListAsync();

        return rows.Select(m => Map(m)).ToList();
    }

    /// <summary>Listing પરની વર્તમાન mandate (જો હોય તો) — NULL જો કોઈ current ન હોય.</summary>
    public async Task<ListingMandateDto?> GetCurrentAsync(Guid listingId)
    {
        // Taken once so every mandate is judged against the same day even if the query runs across
        // midnight.
        var today = DateTime.Today;
        // In-memory filtering: current on today, latest start first.
        var rows = await _mandates.GetAll()
            .AsNoTracking()
            .Include(m => m.Listing)
            .Where(m => m.ListingId == listingId)
            .ToListAsync();
        // Among overlapping current mandates the one with the latest StartDate wins; past, future
        // and terminated ones drop out through IsCurrentOn.
        var mandate = rows.Where(m => m.IsCurrentOn(today))
            .OrderByDescending(m => m.StartDate)
            .FirstOrDefault();

        return mandate is null ? null : Map(mandate);
    }

    /// <summary>
    /// New mandate create અથવા existing update (Id હાજર હોય તો). FeePercent `[0,100]`,
    /// DurationMonths `>= 1`, OwnerId = existing `Client`; exclusive conflict guard via
    /// <c>ListingMandate.Blocks</c>; listing mirror `ClientId = OwnerId`.
    /// Mandate save અને listing mirror write એક `IUnitOfWork` transaction માં.
    /// </summary>
    public async Task<ListingMandateDto> SaveAsync(SaveListingMandateDto input)
    {
        // Checked before any database read so a bad request costs no queries; zero or negative
        // durations are refused.
        if (input.DurationMonths < 1)
        {
            throw new AppException("MandateDurationRequired");
        }

        var feePct = input.FeePercent;
        // Both ends are inclusive, so 0 and 100 are accepted.
        if (feePct < 0m || feePct > 100m)
        {
            throw new AppException("MandateFeeOutOfRange");
        }

        // The listing is read untracked; the owner mirror later reloads it tracked so that this
        // copy is not written back.
        var listing = await _listings.GetAll()
            .AsNoTracking()
            .FirstOrDefaultAsync(l => l.Id == input.ListingId)
            ?? throw new AppException("MandateListingRequired");

        var owner = await _clients.FirstOrDefaultAsync(c => c.Id == input.OwnerId)
            ?? throw new AppException("MandateOwnerRequired");

        ListingMandate mandate;
        if (input.Id.HasValue)
        {
            // HasValue is true here, so this value is the real id and never the default.
            var mandateId = input.Id.GetValueOrDefault();
            mandate = await _mandates.FirstOrDefaultAsync(m => m.Id == mandateId)
                ?? throw new AppException("MandateNotFound");
            // Armed before the terminated check, so a stale RowVersion on the input still counts
            // against this load.
            ConcurrencyArming.ArmFor(_mandates, mandate, input);
            // A terminated mandate is read-only: editing it is refused rather than reopening it.
            if (mandate.TerminatedAt is not null)
            {
                throw new AppException("MandateTerminatedError");
            }
        }
        else
        {
            // The number is drawn before validation finishes, so a request later refused for an
            // exclusive conflict still uses up a sequence value.
            mandate = new ListingMandate
            {
                Id = Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId,
                Number = await _numbers.NextAsync("MAND")
            };
            await _mandates.InsertAsync(mandate);
        }

        mandate.ListingId = listing.Id;
        mandate.OwnerId = owner.Id;
        // Trim removes the joining space when either name part is empty, e.g. "Ana" + " " + ""
        // gives "Ana".
        mandate.OwnerName = (owner.FirstName + " " + owner.LastName).Trim();
        mandate.Kind = input.Kind;
        // Only the date part is kept, so a start sent with a time still begins at midnight.
        mandate.StartDate = input.StartDate.Date;
        mandate.DurationMonths = input.DurationMonths;
        mandate.FeePercent = input.FeePercent;
        // Blank or whitespace-only notes are stored as null, never as an empty string.
        mandate.Notes = string.IsNullOrWhiteSpace(input.Notes) ? null : input.Notes.Trim();

        // Business rule (backend, not UI): an exclusive mandate blocks another active one on
        // the same listing.
        var otherMandates = await _mandates.GetAll()
            .AsNoTracking()
            .Where(other => other.ListingId == listing.Id && other.Id != mandate.Id)
            .ToListAsync();
        // The candidate is compared with every other mandate on the listing, terminated ones
        // included; Blocks decides which of them count.
        if (ListingMandate.Blocks(otherMandates, mandate))
        {
            throw new AppException("MandateExclusiveConflict");
        }

        // The mandate and the listing owner mirror commit together or not at all; leaving early
        // without commit discards both.
        await using var transaction = await _unitOfWork.BeginTransactionAsync();

        await _unitOfWork.SaveChangesAsync();

        var trackedListing = await _listings.FirstOrDefaultAsync(l => l.Id == listing.Id);
        // Written only when the owner actually changes, which avoids a needless update and audit
        // entry.
        if (trackedListing is not null && trackedListing.ClientId != owner.Id)
        {
            trackedListing.ClientId = owner.Id;
            await _unitOfWork.SaveChangesAsync();
        }

        await transaction.CommitAsync();

        // The untracked listing is passed because mandate.Listing is not loaded on this path.
        return Map(mandate, listing);
    }

    /// <summary>
    /// Soft terminate (ક્યારેય hard delete નહીં). Reason ફરજિયાત; પહેલેથી terminated mandate
    /// ફરી terminate થતી નથી.
    /// </summary>
    public async Task<ListingMandateDto> TerminateAsync(Guid id, string reason)
    {
        if (string.IsNullOrWhiteSpace(reason))
        {
            throw new AppException("MandateTerminationReasonRequired");
        }

        var mandate = await _mandates.FirstOrDefaultAsync(m => m.Id == id)
            ?? throw new AppException("MandateNotFound");

        if (mandate.TerminatedAt is not null)
        {
            throw new AppException("MandateTerminatedError");
        }

        // Local server time, unlike the date-only StartDate.
        mandate.TerminatedAt = DateTime.Now;
        mandate.TerminationReason = reason.Trim();

        // No concurrency check is armed here, so a termination overwrites without comparing
        // RowVersion.
        await _unitOfWork.SaveChangesAsync();
        return Map(mandate);
    }

    /// <summary>
    /// "Mandate સમાપ્તિ નજીક" — current today + `DaysLeft &lt;= withinDays`, nearest-first.
    /// </summary>
    public async Task<List<ListingMandateDto>> GetExpiringAsync(int withinDays = DefaultExpiryWarningDays)
    {
        var today = DateTime.Today;

        // Terminated rows are filtered in the database; the date checks run in memory through the
        // entity methods.
        var rows = await _mandates.GetAll()
            .AsNoTracking()
            .Include(m => m.Listing)
            .Where(m => m.TerminatedAt == null)
            .ToListAsync();

        // DaysLeftOn is worked out twice per row, once to filter and once to sort; with withinDays
        // = 60 a mandate with 60 days left is still listed.
        return rows
            .Where(m => m.IsCurrentOn(today) && m.DaysLeftOn(today) <= withinDays)
            .OrderBy(m => m.DaysLeftOn(today))
            .Select(m => Map(m))
            .ToList();
    }

    private static ListingMandateDto Map(ListingMandate mandate, Listing? listing = null)
    {
        var today = DateTime.Today;
        // DaysLeft is filled in even for mandates that are not current, but IsExpiringSoon also
        // requires current.
        var daysLeft = mandate.DaysLeftOn(today);
        var current = mandate.IsCurrentOn(today);

        return new ListingMandateDto
        {
            Id = mandate.Id,
            RowVersion = mandate.RowVersion,
            Number = mandate.Number,
            ListingId = mandate.ListingId,
            ListingName = (listing ?? mandate.Listing)?.Name ?? string.Empty,
            OwnerId = mandate.OwnerId,
            OwnerName = mandate.OwnerName,
            Kind = mandate.Kind,
            StartDate = mandate.StartDate,
            DurationMonths = mandate.DurationMonths,
            LastDay = mandate.LastDay,
            FeePercent = mandate.FeePercent,
            Notes = mandate.Notes,
            TerminatedAt = mandate.TerminatedAt,
            TerminationReason = mandate.TerminationReason,
            IsCurrent = current,
            DaysLeft = daysLeft,
            // A current mandate within the default expiry horizon.
            IsExpiringSoon = current && daysLeft <= DefaultExpiryWarningDays
        };
    }
}
