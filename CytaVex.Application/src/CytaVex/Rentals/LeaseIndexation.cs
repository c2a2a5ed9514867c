/*
 * Proposes, applies and declines yearly rent indexation amendments for leases. ProposeDueAsync
 * walks each lease's anniversaries up to today and inserts one amendment for every anniversary
 * that has none. ApplyAsync rescales the lease's rents from the effective date and rebases later
 * pending amendments on the new rent. DeclineAsync only records the decision with a reason. Both
 * decisions reject amendments that are no longer pending and persist through the unit of work in a
 * single save. Read methods go through LoadAsync, which attaches lease details to each amendment
 * for display.
 */
using Microsoft.EntityFrameworkCore;

using CytaVex.Company;
using CytaVex.Domain;

namespace CytaVex.Rentals;

public sealed class LeaseAmendmentDto
{
    public Guid Id { get; set; }

    public Guid LeaseId { get; set; }

    public string LeaseNumber { get; set; } = string.Empty;

    public string TenantName { get; set; } = string.Empty;

    public string PropertyLabel { get; set; } = string.Empty;

    public DateTime EffectiveDate { get; set; }

    public decimal PreviousRent { get; set; }

    public decimal NewRent { get; set; }

    public decimal Percent { get; set; }

    public LeaseAmendmentStatus Status { get; set; }

    public DateTime? DecidedAt { get; set; }

    public string? DeclineReason { get; set; }

    /// <summary>Augmentation mensuelle proposée (négative s'il s'agit d'une baisse).</summary>
    public decimal Increase => NewRent - PreviousRent;

    /// <summary>En attente depuis plus de 30 jours : la révision a été oubliée, le loyer reste en retard.</summary>
    public bool IsOverdue => Status == LeaseAmendmentStatus.Pending
        && EffectiveDate.Date.AddDays(30) < DateTime.Today;
}

/// <summary>
/// Counts from one ProposeDueAsync run. Proposed is the number of amendments inserted.
/// AlreadyProposed counts anniversaries skipped because an amendment of any status already has that
/// date, so a declined one is never proposed again.
/// </summary>
public sealed class IndexationRunDto
{
    public int Proposed { get; set; }

    public int AlreadyProposed { get; set; }
}

public class LeaseIndexationAppService : AppServiceBase, ILeaseIndexationAppService
{
    private readonly IRepository<Lease, Guid> _leases;
    private readonly IRepository<LeaseAmendment, Guid> _amendments;
    private readonly IRepository<LeaseRent, Guid> _rents;
    private readonly IUnitOfWork _unitOfWork;

    public LeaseIndexationAppService(
        IRepository<Lease, Guid> leases,
        IRepository<LeaseAmendment, Guid> amendments,
        IRepository<LeaseRent, Guid> rents,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _leases = leases;
        _amendments = amendments;
        _rents = rents;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Sorted in memory after LoadAsync, newest first, giving the lease's history.
    /// </summary>
    public async Task<List<LeaseAmendmentDto>> GetForLeaseAsync(Guid leaseId) =>
        (await LoadAsync(a => a.LeaseId == leaseId)).OrderByDescending(a => a.EffectiveDate).ToList();

    /// <summary>
    /// Oldest effective date first, so the longest-waiting proposals lead the list.
    /// </summary>
    public async Task<List<LeaseAmendmentDto>> GetPendingAsync() =>
        (await LoadAsync(a => a.Status == LeaseAmendmentStatus.Pending)).OrderBy(a => a.EffectiveDate).ToList();

    public async Task<IndexationRunDto> ProposeDueAsync()
    {
        var today = DateTime.Today;
        var result = new IndexationRunDto();

        // Only active leases with a positive indexation percent are considered; with a null or
        // zero percent nothing is ever proposed.
        var leases = await _leases.GetAll().AsNoTracking()
            .Where(l => l.Status == LeaseStatus.Active && l.AnnualIndexationPercent != null
                && l.AnnualIndexationPercent > 0)
            .ToListAsync();

        foreach (var lease in leases)
        {
            // Effective dates of every amendment of this lease, whatever its status, fetched once
            // per lease and matched on their date part below.
            var existing = await _amendments.GetAll().AsNoTracking()
                .Where(a => a.LeaseId == lease.Id)
                .Select(a => a.EffectiveDate)
                .ToListAsync();

            // Walks anniversaries until one passes today or the lease end. Example: a lease
            // started two years and three months before today yields the +1 and +2 year
            // anniversaries; +3 years lies after today and ends the loop.
            for (var year = 1; ; year++)
            {
                var anniversary = lease.StartDate.Date.AddYears(year);
                if (anniversary > today || anniversary > lease.EndDate.Date)
                {
                    break;
                }

                if (existing.Any(d => d.Date == anniversary))
                {
                    result.AlreadyProposed++;
                    continue;
                }

                // Amendments inserted in this run are not saved yet and are not applied, so the
                // base here is the last applied amendment or the lease rent. Several missed years
                // therefore share one base until RebasePendingAsync chains them when the first is
                // applied.
                var current = await CurrentRentAsync(lease, anniversary);
                var percent = lease.AnnualIndexationPercent!.Value;

                // NewRent comes from RentScheduleGenerator.IndexedRent on the current rent with
                // the lease percent and a count of 1. The percent is stored so RebasePendingAsync
                // can recompute from another base.
                await _amendments.InsertAsync(new LeaseAmendment
                {
                    Id = Guid.NewGuid(),
                    CompanyId = lease.CompanyId,
                    LeaseId = lease.Id,
                    EffectiveDate = anniversary,
                    PreviousRent = current,
                    NewRent = RentScheduleGenerator.IndexedRent(current, percent, 1),
                    Percent = percent
                });
                result.Proposed++;
            }
        }

        // When every anniversary already had an amendment, nothing was inserted and the save is
        // skipped.
        if (result.Proposed > 0)
        {
            await _unitOfWork.SaveChangesAsync();
        }

        return result;
    }

    /// <summary>Loyer en vigueur à une date : le dernier avenant appliqué, ou le loyer de base du bail.</summary>
    private async Task<decimal> CurrentRentAsync(Lease lease, DateTime at)
    {
        var applied = await _amendments.GetAll().AsNoTracking()
            .Where(a => a.LeaseId == lease.Id && a.Status == LeaseAmendmentStatus.Applied && a.EffectiveDate < at)
            .OrderByDescending(a => a.EffectiveDate)
            .Select(a => a.NewRent)
            .FirstOrDefaultAsync();

        // FirstOrDefaultAsync yields 0 when no applied amendment precedes the date, which falls
        // back to rent plus charges; an applied NewRent of 0 also falls back. The comparison is
        // strict, so an amendment effective on the date itself is not counted.
        return applied > 0 ? applied : lease.MonthlyRent + lease.MonthlyCharges;
    }

    public async Task<LeaseAmendmentDto> ApplyAsync(Guid amendmentId)
    {
        // Loaded with tracking, as are the rents below, so every change here is written by the
        // single SaveChangesAsync at the end.
        var amendment = await _amendments.GetAll().FirstOrDefaultAsync(a => a.Id == amendmentId)
            ?? throw new AppException("Avenant introuvable.");
        if (amendment.Status != LeaseAmendmentStatus.Pending)
        {
            throw new AppException("Cet avenant est déjà décidé.");
        }

        // Rents that are not cancelled, from the effective period onwards, are rescaled in
        // proportion. Example: PreviousRent 1000, NewRent 1020 and a rent of 500 give a ratio of
        // 0.5 and a new amount of 510.00. With a PreviousRent of 0 the ratio is 1, and every rent
        // becomes NewRent.
        var emitted = await _rents.GetAll()
            .Where(r => r.LeaseId == amendment.LeaseId && r.Period >= amendment.EffectiveDate
                && r.Status != RentStatus.Cancelled)
            .ToListAsync();
        foreach (var rent in emitted)
        {
            var ratio = amendment.PreviousRent > 0 ? rent.Amount / amendment.PreviousRent : 1;
            rent.Amount = Math.Round(amendment.NewRent * ratio, 2, MidpointRounding.AwayFromZero);
        }

        amendment.Status = LeaseAmendmentStatus.Applied;
        amendment.DecidedAt = DateTime.Now;
        amendment.DecidedByUserId = CurrentUser.UserId;

        // Les révisions suivantes, déjà proposées mais pas encore appliquées, repartent
        // du loyer qui vient d'être appliqué.
        await RebasePendingAsync(amendment);

        // One save commits the rescaled rents, the decision and the rebased amendments together.
        await _unitOfWork.SaveChangesAsync();
        // Re-read through GetForLeaseAsync so the returned DTO carries the lease number, tenant
        // and property.
        return (await GetForLeaseAsync(amendment.LeaseId)).First(a => a.Id == amendmentId);
    }

    /// <summary>
    /// Recalcule l'avenant suivant sur le montant effectivement appliqué : c'est à partir du
    /// loyer indexé qu'on indexe l'année d'après, pas à partir du loyer du bail.
    /// </summary>
    private async Task RebasePendingAsync(LeaseAmendment applied)
    {
        var following = await _amendments.GetAll()
            .Where(a => a.LeaseId == applied.LeaseId && a.Status == LeaseAmendmentStatus.Pending
                && a.EffectiveDate > applied.EffectiveDate)
            .OrderBy(a => a.EffectiveDate)
            .ToListAsync();

        // Chains the base so each later pending amendment starts from the previous one's new rent.
        // Example: an applied NewRent of 1020 sets the next PreviousRent to 1020 and its NewRent
        // to 1020 indexed at its own stored percent, which then feeds the one after. Pending
        // amendments dated earlier are left untouched.
        var baseRent = applied.NewRent;
        foreach (var next in following)
        {
            next.PreviousRent = baseRent;
            next.NewRent = RentScheduleGenerator.IndexedRent(baseRent, next.Percent, 1);
            baseRent = next.NewRent;
        }
    }

    public async Task<LeaseAmendmentDto> DeclineAsync(Guid amendmentId, string reason)
    {
        // The reason is checked before any lookup and is stored trimmed.
        if (string.IsNullOrWhiteSpace(reason))
        {
            throw new AppException("Un refus d'indexation porte un motif.");
        }

        var amendment = await _amendments.GetAll().FirstOrDefaultAsync(a => a.Id == amendmentId)
            ?? throw new AppException("Avenant introuvable.");
        if (amendment.Status != LeaseAmendmentStatus.Pending)
        {
            throw new AppException("Cet avenant est déjà décidé.");
        }

        amendment.Status = LeaseAmendmentStatus.Declined;
        amendment.DecidedAt = DateTime.Now;
        amendment.DecidedByUserId = CurrentUser.UserId;
        amendment.DeclineReason = reason.Trim();

        await _unitOfWork.SaveChangesAsync();
        return (await GetForLeaseAsync(amendment.LeaseId)).First(a => a.Id == amendmentId);
    }

    private async Task<List<LeaseAmendmentDto>> LoadAsync(System.Linq.Expressions.Expression<System.Func<LeaseAmendment, bool>> where)
    {
        // Read without tracking; an empty result returns early and skips the lease query.
        var rows = await _amendments.GetAll().AsNoTracking().Where(where).ToListAsync();
        if (rows.Count == 0)
        {
            return [];
        }

        var leaseIds = rows.Select(r => r.LeaseId).Distinct().ToList();
        // One query loads the distinct leases for all rows. A missing lease leaves the number,
        // tenant and property empty rather than failing.
        var leases = await _leases.GetAll().AsNoTracking().Where(l => leaseIds.Contains(l.Id)).ToListAsync();

        return rows.Select(a =>
        {
            var lease = leases.FirstOrDefault(l => l.Id == a.LeaseId);
            return new LeaseAmendmentDto
            {
                Id = a.Id,
                LeaseId = a.LeaseId,
                LeaseNumber = lease?.Number ?? string.Empty,
                TenantName = lease?.TenantName ?? string.Empty,
                PropertyLabel = lease?.PropertyLabel ?? string.Empty,
                EffectiveDate = a.EffectiveDate,
                PreviousRent = a.PreviousRent,
                NewRent = a.NewRent,
                Percent = a.Percent,
                Status = a.Status,
                DecidedAt = a.DecidedAt,
                DeclineReason = a.DeclineReason
            };
        }).ToList();
    }
}
