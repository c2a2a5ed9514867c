/*
 * Keeps per-seller commission rates and one commission per sold property, moving it from
 * Provisioned to Validated to Paid, or to Reversed when the sale is cancelled. The static RateFor
 * and AmountOf are shared by provisioning and by a change of seller, so both pick a rate and price
 * it the same way. Each write loads tracked entities and ends with one SaveChangesAsync on the
 * unit of work. The list page and the totals by status run on the same Filtered query, so they
 * always cover the same commissions.
 */
using CytaVex.Authorization.Users;
using CytaVex.Crm;
using CytaVex.Lists;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Sales;

/// <summary>
/// Seller commissions: each company sets a rate per seller (optionally per property kind); a
/// sale provisions the commission of its seller at the rate in force, the manager validates it,
/// then it is paid. A cancelled sale drops a provisioned commission and reverses a validated one.
/// </summary>
public class CommissionAppService : AppServiceBase, ICommissionAppService
{
    private readonly IRepository<CommissionRate, Guid> _rates;
    private readonly IRepository<Commission, Guid> _commissions;
    private readonly IRepository<User, long> _users;
    private readonly IUnitOfWork _unitOfWork;

    public CommissionAppService(
        IRepository<CommissionRate, Guid> rates,
        IRepository<Commission, Guid> commissions,
        IRepository<User, long> users,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _rates = rates;
        _commissions = commissions;
        _users = users;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// The rate that applies to a sale: the seller's rate for that property kind, else the
    /// seller's default rate (no kind); null when the seller has none.
    /// </summary>
    public static CommissionRate RateFor(IEnumerable<CommissionRate> rates, long sellerUserId, PropertyKind kind)
    {
        // The seller's rates are materialised once so both lookups scan the same list. A rate for
        // the sale's own kind wins over the default rate with no kind. Duplicates are not
        // expected, because SaveRateAsync updates the existing row for a seller and kind.
        var own = rates.Where(rate => rate.SellerUserId == sellerUserId).ToList();
        return own.FirstOrDefault(rate => rate.PropertyKind == kind)
               ?? own.FirstOrDefault(rate => rate.PropertyKind == null);
    }

    /// <summary>The amount owed: the fixed amount when set, else base × percent / 100, to the cent.</summary>
    public static decimal AmountOf(decimal saleBase, decimal percent, decimal? fixedAmount) =>
        fixedAmount ?? Math.Round(saleBase * percent / 100m, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Reads without tracking, for display only.
    /// </summary>
    public Task<List<CommissionRate>> GetRatesAsync() =>
        _rates.GetAll().AsNoTracking().OrderBy(rate => rate.SellerUserId).ThenBy(rate => rate.PropertyKind).ToListAsync();

    public async Task SaveRateAsync(long sellerUserId, decimal percent, decimal? fixedAmount, PropertyKind? propertyKind)
    {
        // Both bounds are inclusive, so 0 and 100 are accepted. A null fixed amount means the rate
        // is percent-based; a fixed amount of 0 is allowed.
        if (percent < 0 || percent > 100) throw new AppException("CommissionPercentOutOfRange");
        if (fixedAmount is < 0) throw new AppException("CommissionFixedAmountNegative");

        // This is a tracked query, so edits to a found rate are saved. A null kind matches the
        // seller's default rate.
        var rate = await _rates.GetAll()
            .FirstOrDefaultAsync(r => r.SellerUserId == sellerUserId && r.PropertyKind == propertyKind);
        if (rate is null)
        {
            rate = new CommissionRate
            {
                Id = Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId,
                SellerUserId = sellerUserId,
                PropertyKind = propertyKind,
            };
            // The new rate's percent and fixed amount are set below, like an existing rate's, and
            // one save writes everything.
            await _rates.InsertAsync(rate);
        }
        rate.Percent = percent;
        rate.FixedAmount = fixedAmount;
        // Only the rate row changes here. Commissions already provisioned keep the percent, fixed
        // amount and amount they copied.
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task<CommissionDto> ProvisionForSaleAsync(PropertyKind kind, Guid propertyId, string propertyLabel,
        Guid clientId, string clientName, decimal salePrice, long? sellerUserId = null)
    {
        // One live commission per sold property: provisioning the same sale again returns it.
        var existing = await _commissions.GetAll()
            .FirstOrDefaultAsync(c => c.PropertyKind == kind && c.PropertyId == propertyId
                                      && c.Status != CommissionStatus.Reversed);
        // Commissions that are Validated or Paid also count as live, so provisioning the same sale
        // again returns them unchanged.
        if (existing is not null) return await ToDtoAsync(existing);

        // If no seller is given and there is no current user, the commission has no seller: its
        // percent is 0 and its amount is 0. ValidateAsync refuses it until ChangeSellerAsync
        // assigns a seller.
        var seller = sellerUserId ?? CurrentUser.UserId;
        // Loads every rate the repository returns, and RateFor filters them in memory.
        var rate = seller is { } id ? RateFor(await _rates.GetAll().AsNoTracking().ToListAsync(), id, kind) : null;
        var commission = new Commission
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId,
            PropertyKind = kind,
            PropertyId = propertyId,
            PropertyLabel = propertyLabel ?? string.Empty,
            ClientId = clientId,
            ClientName = clientName ?? string.Empty,
            SellerUserId = seller,
            Base = salePrice,
            Percent = rate?.Percent ?? 0m,
            FixedAmount = rate?.FixedAmount,
            Status = CommissionStatus.Provisioned,
        };
        // The amount is set after the other fields because it depends on them. A sale of
        // 12,000,000 at 1.5% with no fixed amount gives 180,000.00. A fixed amount of 50,000 gives
        // 50,000 whatever the percent. AmountOf rounds halves away from zero: 30,864.19725 becomes
        // 30,864.20.
        commission.Amount = AmountOf(commission.Base, commission.Percent, commission.FixedAmount);
        await _commissions.InsertAsync(commission);
        await _unitOfWork.SaveChangesAsync();
        return await ToDtoAsync(commission);
    }

    public async Task ChangeSellerAsync(Guid commissionId, long sellerUserId, string reason)
    {
        if (string.IsNullOrWhiteSpace(reason)) throw new AppException("CommissionSellerChangeNeedsReason");
        var commission = await LoadAsync(commissionId);
        // The seller can change on a Provisioned or a Validated commission. A validated one keeps
        // its status, but its amount is recomputed.
        if (commission.Status is CommissionStatus.Paid or CommissionStatus.Reversed)
            throw new AppException("CommissionClosed");

        // The new seller's own rate applies from now on.
        var rate = RateFor(await _rates.GetAll().AsNoTracking().ToListAsync(), sellerUserId, commission.PropertyKind);
        commission.SellerUserId = sellerUserId;
        commission.SellerChangeReason = reason.Trim();
        // If the new seller has no rate, the commission drops to 0% and an amount of 0, unless a
        // fixed amount applies.
        commission.Percent = rate?.Percent ?? 0m;
        commission.FixedAmount = rate?.FixedAmount;
        commission.Amount = AmountOf(commission.Base, commission.Percent, commission.FixedAmount);
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task ValidateAsync(Guid commissionId)
    {
        var commission = await LoadAsync(commissionId);
        // Statuses only move forward one step: validation needs Provisioned, and payment (below)
        // needs Validated.
        if (commission.Status != CommissionStatus.Provisioned) throw new AppException("CommissionNotProvisioned");
        if (commission.SellerUserId is null) throw new AppException("CommissionNeedsSeller");
        commission.Status = CommissionStatus.Validated;
        // Uses local time, like PaidAt.
        commission.ValidatedAt = DateTime.Now;
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task MarkPaidAsync(Guid commissionId)
    {
        var commission = await LoadAsync(commissionId);
        if (commission.Status != CommissionStatus.Validated) throw new AppException("CommissionNotValidated");
        commission.Status = CommissionStatus.Paid;
        commission.PaidAt = DateTime.Now;
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task<CommissionDto> OnSaleCancelledAsync(PropertyKind kind, Guid propertyId)
    {
        var commission = await _commissions.GetAll()
            .FirstOrDefaultAsync(c => c.PropertyKind == kind && c.PropertyId == propertyId
                                      && c.Status != CommissionStatus.Reversed);
        // Returns null when the property has no live commission, for example one that was already
        // reversed.
        if (commission is null) return null;

        // The DTO is built before any delete, so the caller still gets the commission's figures
        // when its row is removed.
        var dto = await ToDtoAsync(commission);
        // A provision is deleted outright, while a validated or paid commission stays as a
        // Reversed row. Either way, a later sale of the same property finds no live commission and
        // provisions a new one.
        if (commission.Status == CommissionStatus.Provisioned)
        {
            // Nothing was owed yet: the provision simply goes.
            await _commissions.DeleteAsync(commission);
            dto.Status = CommissionStatus.Reversed;
        }
        else
        {
            commission.Status = CommissionStatus.Reversed;
            dto.Status = CommissionStatus.Reversed;
        }
        await _unitOfWork.SaveChangesAsync();
        return dto;
    }

    public async Task<PagedResultDto<CommissionDto>> GetPagedAsync(PagedCommissionRequestDto input)
    {
        var query = Filtered(input);
        // The total is counted on the filtered query before sorting and paging.
        var total = await query.CountAsync();
        // Order turns the request's sort key into an ordering, with Id as the tie-break. Paging
        // comes after the ordering, so pages do not overlap.
        var rows = await Order.Apply(query, input).Skip(input.SkipCount).Take(input.MaxResultCount).ToListAsync();
        return new PagedResultDto<CommissionDto>(total, await ToDtosAsync(rows));
    }

    public async Task<Dictionary<CommissionStatus, decimal>> GetTotalsByStatusAsync(PagedCommissionRequestDto input)
    {
        // The sums are computed in the database. A status with no matching commission has no key
        // in the result, and reversed commissions are included unless the filter excludes them.
        var sums = await Filtered(input)
            .GroupBy(c => c.Status)
            .Select(g => new { Status = g.Key, Total = g.Sum(c => c.Amount) })
            .ToListAsync();
        return sums.ToDictionary(s => s.Status, s => s.Total);
    }

    private IQueryable<Commission> Filtered(PagedCommissionRequestDto input)
    {
        var query = _commissions.GetAll().AsNoTracking();
        if (input.SellerUserId is { } seller) query = query.Where(c => c.SellerUserId == seller);
        // SellerUserId and UnassignedOnly are applied together if both are set, which can match
        // nothing.
        if (input.UnassignedOnly) query = query.Where(c => c.SellerUserId == null);
        if (input.Status is { } status) query = query.Where(c => c.Status == status);
        // Both date bounds are inclusive and compare against CreationTime as stored.
        if (input.From is { } from) query = query.Where(c => c.CreationTime >= from);
        if (input.To is { } to) query = query.Where(c => c.CreationTime <= to);
        return query;
    }

    /// <summary>
    /// This is a tracked query, so the state changes made by callers are saved.
    /// </summary>
    private async Task<Commission> LoadAsync(Guid id) =>
        await _commissions.GetAll().FirstOrDefaultAsync(c => c.Id == id)
        ?? throw new AppException("CommissionNotFound");

    private async Task<CommissionDto> ToDtoAsync(Commission commission) => (await ToDtosAsync([commission]))[0];

    private async Task<List<CommissionDto>> ToDtosAsync(IReadOnlyList<Commission> commissions)
    {
        // Seller names come from one query over the distinct seller ids. A seller with no user row
        // gets a null SellerName.
        var ids = commissions.Where(c => c.SellerUserId != null).Select(c => c.SellerUserId!.Value).Distinct().ToList();
        var names = ids.Count == 0
            ? new Dictionary<long, string>()
            : await _users.GetAll().AsNoTracking()
                .Where(u => ids.Contains(u.Id))
                .ToDictionaryAsync(u => u.Id, u => (u.Name + " " + u.Surname).Trim());
        return commissions.Select(c => new CommissionDto
        {
            Id = c.Id,
            PropertyKind = c.PropertyKind,
            PropertyId = c.PropertyId,
            PropertyLabel = c.PropertyLabel,
            ClientId = c.ClientId,
            ClientName = c.ClientName,
            SellerUserId = c.SellerUserId,
            SellerName = c.SellerUserId is { } seller ? names.GetValueOrDefault(seller) : null,
            SellerChangeReason = c.SellerChangeReason,
            Base = c.Base,
            Percent = c.Percent,
            FixedAmount = c.FixedAmount,
            Amount = c.Amount,
            Status = c.Status,
            CreationTime = c.CreationTime,
            ValidatedAt = c.ValidatedAt,
            PaidAt = c.PaidAt,
        }).ToList();
    }

    /// <summary>Newest first by default; the Id keeps pages stable.</summary>
    private static readonly SortKeyMap<Commission> Order = SortKeyMap<Commission>
        .KeyedBy("Date", commission => commission.Id)
        .DescendingByDefault()
        .Add("Date", commission => commission.CreationTime)
        .Add("Property", commission => commission.PropertyLabel)
        .Add("Client", commission => commission.ClientName)
        .Add("CommissionBase", commission => commission.Base)
        .Add("Rate", commission => commission.Percent)
        .Add("Status", commission => commission.Status)
        .Add("Amount", commission => commission.Amount);
}
