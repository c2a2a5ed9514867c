/*
 * Maintains and reads the co-buyers of an apartment, premise or parking unit, each holding a
 * percentage share and a rank. UnitAsync looks up a unit's owning client, name and price. GetAsync
 * loads the stored rows by rank, or stands in one unsaved 100% primary row for the owner, and
 * NameAsync attaches display names. SetAsync validates a whole new set, replaces the stored rows,
 * saves, then logs without letting log failures escape. GetBalancesAsync adds each buyer's share
 * of the price and summed incoming cashier payments, and GetForClientAsync reuses it for a
 * client's non-primary rows.
 */
using CytaVex.Clients;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Projects;

/// <summary>
/// Governance + read model for a unit's co-buyers, in the caller's company.
///
/// - The unit's COMMERCIAL owner (Apartment/Premise/Parking.ClientId) is
///   authoritative and is always exactly one of its <see cref="UnitBuyer"/> rows:
///   flagged <see cref="UnitBuyer.IsPrimary"/>, at ANY share (so 70/30 = primary
///   70 + co 30 works).
/// </summary>
public class UnitBuyerService : AppServiceBase, IUnitBuyerService
{
    /// <summary>
    /// Buyer rows for one unit are identified by Kind plus PropertyId, never by a foreign key to a
    /// specific unit table.
    /// </summary>
    private readonly IRepository<UnitBuyer, Guid> _buyers;
    private readonly IRepository<Client, Guid> _clients;
    private readonly IRepository<Apartment, Guid> _apartments;
    private readonly IRepository<Premise, Guid> _premises;
    private readonly IRepository<Parking, Guid> _parkings;
    /// <summary>
    /// Read only by GetBalancesAsync, to total what each buyer has paid against a unit.
    /// </summary>
    private readonly IRepository<Cashiers.Cashier, Guid> _cashiers;
    private readonly IPartyInteractionAppService _interactions;
    private readonly IUnitOfWork _unitOfWork;

    public UnitBuyerService(
        IRepository<UnitBuyer, Guid> buyers,
        IRepository<Client, Guid> clients,
        IRepository<Apartment, Guid> apartments,
        IRepository<Premise, Guid> premises,
        IRepository<Parking, Guid> parkings,
        IRepository<Cashiers.Cashier, Guid> cashiers,
        IPartyInteractionAppService interactions,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _buyers = buyers;
        _clients = clients;
        _apartments = apartments;
        _premises = premises;
        _parkings = parkings;
        _cashiers = cashiers;
        _interactions = interactions;
        _unitOfWork = unitOfWork;
    }

    // The unit's current commercial owner (primary) + quoted selling price.
    private async Task<(Guid? ClientId, string Name, decimal TotalPrice)?> UnitAsync(
        PropertyKind kind, Guid unitId)
    {
        // The default branch serves Apartment and any other kind value, matching PropertyTypeOf's
        // fallback.
        switch (kind)
        {
            case PropertyKind.Premise:
            {
                var p = await _premises.GetAll().AsNoTracking()
                    .FirstOrDefaultAsync(x => x.Id == unitId);
                // Returns null when the unit is missing; a missing TotalPrice becomes 0, so every
                // share amount for that unit is 0.
                return p is null ? null : (p.ClientId, p.Name, p.TotalPrice ?? 0);
            }
            case PropertyKind.Parking:
            {
                var p = await _parkings.GetAll().AsNoTracking()
                    .FirstOrDefaultAsync(x => x.Id == unitId);
                return p is null ? null : (p.ClientId, p.Name, p.TotalPrice ?? 0);
            }
            default:
            {
                var a = await _apartments.GetAll().AsNoTracking()
                    .FirstOrDefaultAsync(x => x.Id == unitId);
                // An apartment's price is derived from size times unit price, for example 80 ×
                // 1500 = 120000.
                return a is null ? null : (a.ClientId, a.Name, (decimal)a.Size * a.Price);
            }
        }
    }

    public async Task<List<UnitBuyerDto>> GetAsync(PropertyKind kind, Guid unitId)
    {
        var unit = await UnitAsync(kind, unitId);
        // Empty when the unit is missing or has no owning client; otherwise the owner id is bound
        // to primary.
        if (unit?.ClientId is not { } primary)
        {
            return [];
        }

        // Ordered by Rank, so the primary row that SetAsync writes at Rank 0 comes first.
        var rows = await _buyers.GetAll().AsNoTracking()
            .Where(b => b.Kind == kind && b.PropertyId == unitId)
            .OrderBy(b => b.Rank)
            .ToListAsync();

        // A unit with no lines holding its owner is lazily primary at 100%,
        // so every unit always answers its real buyer.
        if (rows.Count == 0 || !rows.Any(r => r.ClientId == primary))
        {
            // This row is never saved. It also replaces stored rows that omit the current owner,
            // so rows left from a previous owner are hidden rather than shown.
            rows = new List<UnitBuyer>
            {
                new()
                {
                    ClientId = primary, SharePercent = 100, IsPrimary = true, Rank = 0
                }
            };
        }

        return await NameAsync(rows);
    }

    private async Task<List<UnitBuyerDto>> NameAsync(IReadOnlyList<UnitBuyer> rows)
    {
        // Distinct ids keep the lookup query small; the dictionary then serves every row,
        // including the repeated ones.
        var ids = rows.Select(r => r.ClientId).Distinct().ToList();
        var clients = await _clients.GetAll().AsNoTracking()
            .Where(c => ids.Contains(c.Id))
            .Select(c => new
            {
                c.Id,
                c.PartyType,
                c.LegalName,
                c.FirstName,
                c.LastName
            })
            .ToDictionaryAsync(c => c.Id);

        // A buyer whose client is not found gets an empty name and the Individual party type
        // instead of failing.
        return rows.Select(r => new UnitBuyerDto
        {
            ClientId = r.ClientId,
            ClientName = clients.TryGetValue(r.ClientId, out var c)
                ? ClientNaming.DisplayName(c.PartyType, c.LegalName, c.FirstName, c.LastName)
                : string.Empty,
            PartyType = clients.TryGetValue(r.ClientId, out var cc) ? cc.PartyType : ClientPartyType.Individual,
            SharePercent = r.SharePercent,
            IsPrimary = r.IsPrimary,
            Rank = r.Rank
        }).ToList();
    }

    public async Task<List<UnitBuyerDto>> SetAsync(SetUnitBuyersDto input)
    {
        if (input.Buyers.Count == 0)
        {
            throw new AppException("CoBuyersNeedOne");
        }

        // Each client may appear only once in a set.
        if (input.Buyers.Select(b => b.ClientId).Distinct().Count() != input.Buyers.Count)
        {
            throw new AppException("CoBuyerDuplicate");
        }

        // Each share must lie in (0, 100]; zero and negative shares are rejected.
        if (input.Buyers.Any(b => b.SharePercent <= 0 || b.SharePercent > 100))
        {
            throw new AppException("CoBuyerShareInvalid");
        }

        // The shares must total 100% before anything changes — an unbalanced
        // ownership never becomes the unit's truth.
        if (Math.Abs(input.Buyers.Sum(b => b.SharePercent) - 100) > 0.01m)
        {
            // The tolerance is 0.01: 33.33 × 3 = 99.99 is off by exactly 0.01 and passes, while
            // 33.33 + 33.33 + 33.32 = 99.98 fails.
            throw new AppException("CoBuyersSharesMustTotal100");
        }

        // The primary row must be the unit's current commercial owner; an
        // ownership change is never a one-line flip here. Co-buyers may
        // join/leave freely.
        var unit = await UnitAsync(input.Kind, input.UnitId)
            ?? throw new AppException("UnitNotFound");
        // The primary is whoever is first in the input list. A unit without an owner has a null
        // ClientId, which never equals a Guid, so it cannot be given buyers.
        if (unit.ClientId != input.Buyers[0].ClientId)
        {
            throw new AppException("CoBuyersPrimaryMustBeUnitClient");
        }

        var ids = input.Buyers.Select(b => b.ClientId).ToList();
        var knownCount = await _clients.GetAll().AsNoTracking()
            .Where(c => ids.Contains(c.Id))
            .Select(c => c.Id)
            .ToListAsync();
        // Duplicates were already rejected, so a shorter result means at least one id has no
        // client.
        if (knownCount.Count != input.Buyers.Count)
        {
            throw new AppException("ClientNotFound");
        }

        // Replace the set: delete the old lines, then write the new set
        // primary-first.
        var old = await _buyers.GetAll()
            .Where(b => b.Kind == input.Kind && b.PropertyId == input.UnitId)
            .ToListAsync();
        // The old rows are loaded with tracking, unlike the other reads here, because they are
        // passed to DeleteAsync.
        foreach (var row in old)
        {
            await _buyers.DeleteAsync(row);
        }

        // The first input entry gets Rank 0 and IsPrimary; each later entry gets the next rank.
        var rank = 0;
        var rows = new List<UnitBuyer>();
        foreach (var row in input.Buyers)
        {
            // Shares are stored rounded to two places, e.g. 33.333 becomes 33.33, while validation
            // used the unrounded values.
            var add = new UnitBuyer
            {
                Id = Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId,
                Kind = input.Kind,
                PropertyId = input.UnitId,
                ClientId = row.ClientId,
                SharePercent = Math.Round(row.SharePercent, 2),
                IsPrimary = rank == 0,
                Rank = rank++
            };
            rows.Add(add);
            await _buyers.InsertAsync(add);
        }

        // Logging only happens after this save, so a log failure cannot undo the new set.
        await _unitOfWork.SaveChangesAsync();
        // Names are resolved from the rows just built, in input order, not re-read from storage.
        var named = await NameAsync(rows);

        // Best-effort: only a set with more than the single buyer is logged,
        // on the unit and on each buyer.
        if (named.Count > 1)
        {
            // The 0.## format drops trailing zeros, so 70.00 prints as 70 and 33.50 as 33.5.
            var detail = string.Join(", ", named.Select(b =>
                $"{b.ClientName} {b.SharePercent:0.##} %"));
            await TryLogAsync(() => _interactions.LogSubjectEventAsync(
                ActivitySubjectType.Property, input.UnitId, "CoBuyersSetEvent", detail));
            foreach (var buyer in named)
            {
                // Every buyer, the primary included, gets its own note naming the unit and its
                // share.
                await TryLogAsync(() => _interactions.LogAsync(new CreatePartyInteractionDto
                {
                    Party = PartyRef.Client(buyer.ClientId),
                    Type = InteractionType.Note,
                    Subject = "CoBuyerShareEvent",
                    Notes = $"{unit.Name} — {buyer.SharePercent:0.##} %"
                }));
            }
        }

        return named;
    }

    // A failed log entry never blocks the change.
    private static async Task TryLogAsync(Func<Task> log)
    {
        // Every exception from the log call is caught and discarded, and the method completes
        // normally.
        try
        {
            await log();
        }
        catch (Exception)
        {
        }
    }

    public async Task ClearAsync(PropertyKind kind, Guid unitId)
    {
        var old = await _buyers.GetAll()
            .Where(b => b.Kind == kind && b.PropertyId == unitId)
            .ToListAsync();
        // Nothing to delete means no save is issued.
        if (old.Count == 0)
        {
            return;
        }

        // Afterwards GetAsync falls back to the owner alone at 100%.
        foreach (var row in old)
        {
            await _buyers.DeleteAsync(row);
        }

        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Maps the unit kind to the cashier's property type so payments match the same unit.
    /// </summary>
    private static Cashiers.CashierPropertyType PropertyTypeOf(PropertyKind kind) => kind switch
    {
        PropertyKind.Premise => Cashiers.CashierPropertyType.Premise,
        PropertyKind.Parking => Cashiers.CashierPropertyType.Parking,
        _ => Cashiers.CashierPropertyType.Apartment
    };

    public async Task<List<UnitBuyerBalanceDto>> GetBalancesAsync(PropertyKind kind, Guid unitId)
    {
        var unit = await UnitAsync(kind, unitId);
        if (unit is null)
        {
            return [];
        }

        var buyers = await GetAsync(kind, unitId);
        if (buyers.Count == 0)
        {
            return [];
        }

        var propertyType = PropertyTypeOf(kind);
        var ids = buyers.Select(b => b.ClientId).ToList();

        // Money attributes to the payer, not the unit's owner — sum each
        // co-buyer's own Received amounts against this unit.
        var paid = (await _cashiers.GetAll().AsNoTracking()
                .Where(c => !c.IsRemoved
                    && c.TransactionType == Cashiers.TransactionType.In
                    && c.EntityType == Cashiers.CashierEntityType.Client
                    && c.PropertyType == propertyType
                    && c.PropertyId == unitId
                    && c.EntityId != null
                    && ids.Contains(c.EntityId.Value))
                .Select(c => new { c.EntityId, c.Amount })
                .ToListAsync())
            .GroupBy(c => c.EntityId!.Value)
            .ToDictionary(g => g.Key, g => g.Sum(c => c.Amount.GetValueOrDefault()));

        // For example, a total of 120000 at 30% gives ShareAmount 36000.00; Paid is 0 for a buyer
        // with no payments.
        return buyers.Select(b => new UnitBuyerBalanceDto
        {
            ClientId = b.ClientId,
            ClientName = b.ClientName,
            PartyType = b.PartyType,
            SharePercent = b.SharePercent,
            IsPrimary = b.IsPrimary,
            Rank = b.Rank,
            ShareAmount = Math.Round(unit.Value.TotalPrice * b.SharePercent / 100m, 2),
            Paid = paid.GetValueOrDefault(b.ClientId)
        }).ToList();
    }

    public async Task<List<CoOwnedUnitDto>> GetForClientAsync(Guid clientId)
    {
        // Co-owned rows only — the client's own primary units are not listed.
        var rows = await _buyers.GetAll().AsNoTracking()
            .Where(b => b.ClientId == clientId && !b.IsPrimary)
            .ToListAsync();

        var result = new List<CoOwnedUnitDto>();
        // Each row triggers its own unit, buyer and payment queries.
        foreach (var row in rows)
        {
            var balances = await GetBalancesAsync(row.Kind, row.PropertyId);
            var mine = balances.FirstOrDefault(b => b.ClientId == clientId);
            if (mine is null)
            {
                continue;
            }

            // Looked up again only for the name; a missing unit leaves the name empty.
            var unit = await UnitAsync(row.Kind, row.PropertyId);
            result.Add(new CoOwnedUnitDto
            {
                Kind = row.Kind,
                UnitId = row.PropertyId,
                UnitName = unit?.Name ?? string.Empty,
                SharePercent = mine.SharePercent,
                ShareAmount = mine.ShareAmount,
                Paid = mine.Paid
            });
        }

        return result;
    }
}
