/*
 * Stores the charges declared for a listing and settles them against each lease. A settlement
 * compares the lease's share of the charges that overlap a period with the charge advances
 * collected on its rents. BuildAsync does this calculation without saving it: PreviewAsync exposes
 * it, SettleAsync freezes its figures once per exact lease period, and GetSettlementsAsync
 * rebuilds each stored settlement but restores its saved figures. CollectAsync,
 * CreditOnNextRentAsync and RefundAsync each close a settlement through LoadPendingAsync, which
 * requires it to be Pending, and each answers through ReadAsync.
 */
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Listings;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Rentals;

/// <summary>
/// Service applicatif des charges de location : saisie des charges d’un
/// bien et régularisation des charges des baux.
/// </summary>
public class RentalChargeAppService : AppServiceBase, IRentalChargeAppService
{
    private readonly IRepository<RentalCharge, Guid> _charges;
    private readonly IRepository<ChargeSettlement, Guid> _settlements;
    private readonly IRepository<Lease, Guid> _leases;
    private readonly IRepository<LeaseRent, Guid> _rents;
    private readonly IRepository<Listing, Guid> _listings;
    private readonly ICashierAppService _cashiers;
    private readonly IUnitOfWork _unitOfWork;

    public RentalChargeAppService(IRepository<RentalCharge, Guid> charges,
        IRepository<ChargeSettlement, Guid> settlements,
        IRepository<Lease, Guid> leases,
        IRepository<LeaseRent, Guid> rents,
        IRepository<Listing, Guid> listings,
        ICashierAppService cashiers,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _charges = charges;
        _settlements = settlements;
        _leases = leases;
        _rents = rents;
        _listings = listings;
        _cashiers = cashiers;
        _unitOfWork = unitOfWork;
    }

    /// <inheritdoc />
    public async Task<List<RentalChargeDto>> GetChargesAsync(Guid listingId, DateTime from, DateTime to)
    {
        // Bounds are truncated to whole days and both ends are inclusive. A charge covering a
        // whole year is returned for a request on one of its months, and a charge ending exactly
        // on the start day also counts.
        var start = from.Date;
        var end = to.Date;

        // Chevauchement de période : une charge déclarée pour le bien compte
        // dès que sa période recoupe celle demandée.
        var charges = await _charges.GetAll().AsNoTracking()
            .Where(charge => charge.ListingId == listingId
                && charge.PeriodStart <= end && charge.PeriodEnd >= start)
            .OrderBy(charge => charge.PeriodStart).ThenBy(charge => charge.Nature)
            .ToListAsync();

        return charges.ConvertAll(Map);
    }

    /// <inheritdoc />
    public async Task<RentalChargeDto> SaveChargeAsync(RentalChargeDto input)
    {
        // A zero or negative amount is refused. A one-day period, where start equals end, is
        // accepted, since only an end strictly before the start fails.
        if (input.Amount <= 0)
        {
            throw new AppException("RentalChargeAmountRequired");
        }

        if (input.PeriodEnd.Date < input.PeriodStart.Date)
        {
            throw new AppException("RentalChargePeriodInverted");
        }

        // An empty Id and an Id that matches no stored charge both create a new charge with a
        // freshly generated Id, so the caller's Id is not kept.
        var charge = input.Id == Guid.Empty
            ? null
            : await _charges.FirstOrDefaultAsync(c => c.Id == input.Id);

        if (charge is null)
        {
            charge = new RentalCharge
            {
                Id = Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
                ListingId = input.ListingId,
            };
            await _charges.InsertAsync(charge);
        }

        // Fields are assigned after the lookup or insert so that creation and update share one
        // path, and the SaveChangesAsync below is their only commit. The listing is set only on
        // creation. A blank label is stored as null.
        charge.Nature = input.Nature;
        charge.Amount = input.Amount;
        charge.PeriodStart = input.PeriodStart.Date;
        charge.PeriodEnd = input.PeriodEnd.Date;
        charge.Label = string.IsNullOrWhiteSpace(input.Label) ? null : input.Label.Trim();

        await _unitOfWork.SaveChangesAsync();
        return Map(charge);
    }

    /// <inheritdoc />
    public async Task DeleteChargeAsync(Guid id)
    {
        await _charges.DeleteAsync(id);
        await _unitOfWork.SaveChangesAsync();
    }

    /// <inheritdoc />
    public Task<ChargeSettlementDto> PreviewAsync(Guid leaseId, DateTime from, DateTime to)
        => BuildAsync(leaseId, from, to);

    /// <inheritdoc />
    public async Task<ChargeSettlementDto> SettleAsync(Guid leaseId, DateTime from, DateTime to)
    {
        var start = from.Date;
        var end = to.Date;

        // Only a closed period can be settled. The end must be strictly before today, so a period
        // ending today is refused.
        if (end >= DateTime.Today)
        {
            throw new AppException("ChargeSettlementPeriodNotClosed");
        }

        // A duplicate means the same lease with an identical start and end. A different period
        // that overlaps a settled one passes this check.
        var already = await _settlements.GetAll().AsNoTracking()
            .AnyAsync(settlement => settlement.LeaseId == leaseId
                && settlement.PeriodStart == start && settlement.PeriodEnd == end);
        if (already)
        {
            throw new AppException("ChargeSettlementAlreadyDone");
        }

        // The share, real amount and collected advance of this preview are frozen into the stored
        // settlement. The same DTO is returned, stamped with the new Id and settlement time.
        var preview = await BuildAsync(leaseId, start, end);

        var entity = new ChargeSettlement
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
            LeaseId = leaseId,
            ListingId = preview.ListingId,
            PeriodStart = start,
            PeriodEnd = end,
            RealShare = preview.RealShare,
            CollectedAdvance = preview.CollectedAdvance,
            SharePercent = preview.SharePercent,
            SettledAt = DateTime.Now,
        };

        await _settlements.InsertAsync(entity);
        await _unitOfWork.SaveChangesAsync();

        preview.Id = entity.Id;
        preview.SettledAt = entity.SettledAt;
        return preview;
    }

    /// <summary>
    /// Calcule la régularisation sans l’enregistrer : charges réelles de la
    /// période ramenées à la quote-part du bail, face aux provisions encaissées.
    /// </summary>
    private async Task<ChargeSettlementDto> BuildAsync(Guid leaseId, DateTime from, DateTime to)
    {
        var start = from.Date;
        var end = to.Date;

        var lease = await _leases.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(l => l.Id == leaseId)
            ?? throw new AppException("LeaseNotFound");

        // Charges are declared per listing, so a lease without a listing cannot be settled. The
        // listing record itself may be missing; its size is then null and the lease's own label is
        // shown.
        if (lease.ListingId is not { } listingId)
        {
            throw new AppException("ChargeSettlementNeedsListing");
        }

        var listing = await _listings.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(l => l.Id == listingId);

        // La quote-part tient compte de tous les baux du bien recouvrant la
        // période.
        var leases = await _leases.GetAll().AsNoTracking()
            .Where(l => l.ListingId == listingId)
            .ToListAsync();
        var overlapping = leases
            .Where(l => l.StartDate.Date <= end && l.EndDate.Date >= start)
            .ToList();
        var phaseSizes = overlapping.Select(_ => listing?.Size).ToList();
        // A lease outside the period takes no share of its charges.
        var share = overlapping.Any(l => l.Id == lease.Id)
            ? ChargeSettlement.ShareOf(listing?.Size, phaseSizes)
            : 0;

        // A charge counts in full whenever its period touches the settlement period. Its amount is
        // not prorated to the overlapping days.
        var charges = await _charges.GetAll().AsNoTracking()
            .Where(charge => charge.ListingId == listingId
                && charge.PeriodStart <= end && charge.PeriodEnd >= start)
            .ToListAsync();

        // The share is a percentage applied per nature and rounded to cents away from zero before
        // summing. For example, 100.05 at 50 gives 50.025, stored as 50.03. The real share is the
        // sum of these rounded lines.
        var lines = charges
            .GroupBy(charge => charge.Nature)
            .Select(group => new ChargeBreakdownLineDto
            {
                Nature = group.Key,
                PropertyAmount = group.Sum(charge => charge.Amount),
                LeaseShare = Math.Round(
                    group.Sum(charge => charge.Amount) * share / 100m,
                    2, MidpointRounding.AwayFromZero),
            })
            .OrderBy(line => line.Nature)
            .ToList();

        // Only rent terms whose period falls inside the dates, bounds included, count toward the
        // advance. Each term adds what CollectedChargePart derives from its amount, its paid
        // amount and the lease's monthly rent and charges.
        var rents = await _rents.GetAll().AsNoTracking()
            .Where(rent => rent.LeaseId == leaseId && rent.Period >= start && rent.Period <= end)
            .ToListAsync();
        var collectedAdvance = rents.Sum(rent => ChargeSettlement.CollectedChargePart(
            rent.Amount, rent.PaidAmount, lease.MonthlyRent, lease.MonthlyCharges));

        var realShare = lines.Sum(line => line.LeaseShare);

        // A positive balance means the tenant owes more than was provisioned, and a negative one
        // is a credit. For example, a real share of 480 against 600 collected gives -120 with
        // IsCredit true.
        return new ChargeSettlementDto
        {
            LeaseId = leaseId,
            LeaseNumber = lease.Number,
            TenantName = lease.TenantName,
            ListingId = listingId,
            ListingName = listing?.Name ?? lease.PropertyLabel,
            PeriodStart = start,
            PeriodEnd = end,
            SharePercent = share,
            RealShare = realShare,
            CollectedAdvance = collectedAdvance,
            Balance = realShare - collectedAdvance,
            IsCredit = realShare - collectedAdvance < 0,
            Outcome = ChargeSettlementOutcome.Pending,
            Lines = lines,
        };
    }

    /// <inheritdoc />
    public async Task<List<ChargeSettlementDto>> GetSettlementsAsync(Guid leaseId)
    {
        var settlements = await _settlements.GetAll().AsNoTracking()
            .Where(settlement => settlement.LeaseId == leaseId)
            .OrderByDescending(settlement => settlement.PeriodStart)
            .ToListAsync();

        var result = new List<ChargeSettlementDto>();
        foreach (var settlement in settlements)
        {
            // Rebuilding supplies the breakdown lines and the names. The stored figures then
            // overwrite the recalculated ones, so later changes to charges or rents alter the
            // lines but not the stored totals. This runs one full calculation per settlement.
            var dto = await BuildAsync(settlement.LeaseId, settlement.PeriodStart, settlement.PeriodEnd);
            dto.Id = settlement.Id;
            dto.SharePercent = settlement.SharePercent;
            dto.RealShare = settlement.RealShare;
            dto.CollectedAdvance = settlement.CollectedAdvance;
            dto.Balance = settlement.Balance;
            dto.IsCredit = settlement.IsCredit;
            dto.Outcome = settlement.Outcome;
            dto.SettledAt = settlement.SettledAt;
            result.Add(dto);
        }
        return result;
    }

    /// <inheritdoc />
    public async Task<ChargeSettlementDto> CollectAsync(Guid settlementId, CashierType method = CashierType.Cash)
    {
        var settlement = await LoadPendingAsync(settlementId);
        // Collection applies only to a positive balance, meaning the tenant owes money. A zero
        // balance or a credit is refused.
        if (settlement.Balance <= 0)
        {
            throw new AppException("ChargeSettlementNothingToCollect");
        }

        // A missing lease does not stop the collection. The cashier entry is then created without
        // tenant or listing, and the comment has no lease number.
        var lease = await _leases.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(l => l.Id == settlement.LeaseId);

        // L’encaissement passe par la caisse.
        var cashier = await _cashiers.CreateAsync(new CreateCashierDto
        {
            CashierType = method,
            Date = DateTime.Now.Date,
            Amount = settlement.Balance,
            TransactionType = TransactionType.Credit,
            EntityType = CashierEntityType.TenantPayment,
            EntityId = lease?.TenantId,
            PropertyType = lease?.ListingId != null ? CashierPropertyType.Listing : null,
            PropertyId = lease?.ListingId,
            Comment = "Régularisation de charges — " + lease?.Number,
        });

        // The settlement is closed and linked only after its cashier entry has been created. Its
        // new outcome makes LoadPendingAsync refuse any second closing.
        settlement.Outcome = ChargeSettlementOutcome.Collected;
        settlement.CashierId = cashier.Id;
        await _unitOfWork.SaveChangesAsync();

        return await ReadAsync(settlement);
    }

    /// <inheritdoc />
    public async Task<ChargeSettlementDto> CreditOnNextRentAsync(Guid settlementId)
    {
        var settlement = await LoadPendingAsync(settlementId);
        if (!settlement.IsCredit)
        {
            throw new AppException("ChargeSettlementNotACredit");
        }

        // Le trop-perçu vient en déduction du terme non soldé le plus
        // ancien ; sans terme dû, l’opération est refusée.
        var rent = await _rents.GetAll()
            .Where(rent => rent.LeaseId == settlement.LeaseId && rent.Status != RentStatus.Paid)
            .OrderBy(rent => rent.DueDate)
            .FirstOrDefaultAsync()
            ?? throw new AppException("ChargeSettlementNoRentToCredit");

        // For example, with a balance of -20 on a rent of 600 of which 580 is paid, the paid
        // amount becomes 600 and the status becomes Paid. A credit larger than the amount still
        // due on that rent is refused.
        var total = Math.Abs(settlement.Balance);
        // The same error key as for a missing rent is used when the credit exceeds what remains
        // due on the oldest open term.
        if (total > rent.Amount - rent.PaidAmount)
        {
            throw new AppException("ChargeSettlementNoRentToCredit");
        }
        rent.PaidAmount = Math.Min(rent.Amount, rent.PaidAmount + total);
        // The term becomes Paid only when the credit covers its whole remainder and Partial
        // otherwise. PaidAt is stamped only on full payment.
        rent.Status = rent.PaidAmount >= rent.Amount ? RentStatus.Paid : RentStatus.Partial;
        if (rent.Status == RentStatus.Paid)
        {
            rent.PaidAt = DateTime.Now;
        }

        // The rent was loaded with tracking, so this single save stores both the rent's new paid
        // amount and the closed settlement.
        settlement.Outcome = ChargeSettlementOutcome.CreditedOnRent;
        settlement.CreditedRentId = rent.Id;
        await _unitOfWork.SaveChangesAsync();

        return await ReadAsync(settlement);
    }

    /// <inheritdoc />
    public async Task<ChargeSettlementDto> RefundAsync(Guid settlementId, CashierType method = CashierType.Cash)
    {
        var settlement = await LoadPendingAsync(settlementId);
        if (!settlement.IsCredit)
        {
            throw new AppException("ChargeSettlementNotACredit");
        }

        var lease = await _leases.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(l => l.Id == settlement.LeaseId);

        // A refund is written as a debit for the absolute balance, so a balance of -120 becomes a
        // debit of 120.
        var cashier = await _cashiers.CreateAsync(new CreateCashierDto
        {
            CashierType = method,
            Date = DateTime.Now.Date,
            Amount = Math.Abs(settlement.Balance),
            TransactionType = TransactionType.Debit,
            EntityType = CashierEntityType.TenantPayment,
            EntityId = lease?.TenantId,
            PropertyType = lease?.ListingId != null ? CashierPropertyType.Listing : null,
            PropertyId = lease?.ListingId,
            Comment = "Remboursement de charges — " + lease?.Number,
        });

        settlement.Outcome = ChargeSettlementOutcome.Refunded;
        settlement.CashierId = cashier.Id;
        await _unitOfWork.SaveChangesAsync();

        return await ReadAsync(settlement);
    }

    private async Task<ChargeSettlement> LoadPendingAsync(Guid settlementId)
    {
        // Loaded with tracking, unlike the read queries, so that callers can change its outcome
        // and save it.
        var settlement = await _settlements.FirstOrDefaultAsync(s => s.Id == settlementId);
        if (settlement is null)
        {
            throw new AppException("ChargeSettlementNotFound");
        }
        if (settlement.Outcome != ChargeSettlementOutcome.Pending)
        {
            throw new AppException("ChargeSettlementAlreadySettled");
        }
        return settlement;
    }

    private async Task<ChargeSettlementDto> ReadAsync(ChargeSettlement settlement)
    {
        // Reading back through GetSettlementsAsync gives the returned DTO the same rebuilt lines
        // and stored figures as the list. To return one settlement, it rebuilds every settlement
        // of the lease.
        var settlements = await GetSettlementsAsync(settlement.LeaseId);
        return settlements.First(dto => dto.Id == settlement.Id);
    }

    private static RentalChargeDto Map(RentalCharge charge) => new()
    {
        Id = charge.Id,
        ListingId = charge.ListingId,
        Nature = charge.Nature,
        Amount = charge.Amount,
        PeriodStart = charge.PeriodStart,
        PeriodEnd = charge.PeriodEnd,
        Label = charge.Label,
    };
}
