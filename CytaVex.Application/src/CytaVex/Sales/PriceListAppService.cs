using CytaVex.Crm;
using Microsoft.EntityFrameworkCore;
using CytaVex.Authorization;
using CytaVex.Authorization.Users;
using CytaVex.Domain;
using CytaVex.Listings;
using CytaVex.Projects;

namespace CytaVex.Sales;

/// <summary>La grille des prix : les barèmes par phase, le prix
/// qui en sort ici ; les plafonds de remise par rôle. Conception : la notation se
/// lit dans la grille — <see cref="PriceResolutionDto"/>.</summary>
public class PriceListAppService : AppServiceBase, IPriceListAppService
{
    private readonly IRepository<PriceList, Guid> _priceLists;
    private readonly IRepository<RoleDiscountCap, Guid> _caps;
    private readonly IRepository<Apartment, Guid> _apartments;
    private readonly IRepository<Premise, Guid> _premises;
    private readonly IRepository<Parking, Guid> _parkings;
    private readonly IRepository<ApartmentType, Guid> _apartmentTypes;
    private readonly IRepository<Listing, Guid> _listings;
    private readonly IRepository<UserRole> _userRoles;
    private readonly IUnitOfWork _unitOfWork;

    public PriceListAppService(
        IRepository<PriceList, Guid> priceLists,
        IRepository<RoleDiscountCap, Guid> caps,
        IRepository<Apartment, Guid> apartments,
        IRepository<Premise, Guid> premises,
        IRepository<Parking, Guid> parkings,
        IRepository<ApartmentType, Guid> apartmentTypes,
        IRepository<Listing, Guid> listings,
        IRepository<UserRole> userRoles,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _priceLists = priceLists;
        _caps = caps;
        _apartments = apartments;
        _premises = premises;
        _parkings = parkings;
        _apartmentTypes = apartmentTypes;
        _listings = listings;
        _userRoles = userRoles;
        _unitOfWork = unitOfWork;
    }

    /// <summary>Les barèmes d'un projet, les lignes intactes. Le marqueur « en
    /// vigueur » ne dit pas « courante » : c'est la phase en
    /// cours d'exécution, donc la plus récente déjà ouverte.</summary>
    public async Task<List<PriceListDto>> GetForProjectAsync(Guid projectId)
    {
        var lists = await _priceLists.GetAll()
            .AsNoTracking()
            .Include(p => p.Lines)
            .Where(p => p.ProjectId == projectId)
            .OrderByDescending(p => p.StartDate)
            .ToListAsync();

        // This runs over all listed phases, archived ones included. ActiveOf filters archived
        // phases out itself, so at most one DTO is flagged active.
        var activeId = ActiveOf(lists)?.Id;
        var typeNames = await _apartmentTypes.GetAll()
            .AsNoTracking()
            .ToDictionaryAsync(t => t.Id, t => t.Name);

        return lists.Select(list => ToDto(list, list.Id == activeId, typeNames)).ToList();
    }

    /// <summary>
    /// The active phase is the latest non-archived one whose start day is today or earlier, by
    /// local date. Future phases are ignored. For example, with phases starting on day 10 and day
    /// 40 and today being day 20, the day-10 phase is active. The result is null when nothing
    /// qualifies.
    /// </summary>
    private static PriceList? ActiveOf(IEnumerable<PriceList> lists) => lists
        .Where(p => !p.IsArchived && p.StartDate.Date <= DateTime.Now.Date)
        .OrderByDescending(p => p.StartDate)
        .FirstOrDefault();

    /// <summary>Création ou correction ; le jeu des lignes est celui de la saisie
    /// une ligne sans prix n'est pas enregistrée.</summary>
    public async Task<PriceListDto> SaveAsync(SavePriceListDto input)
    {
        if (string.IsNullOrWhiteSpace(input.PhaseName))
            throw new AppException("Une phase porte un nom.");

        // RG-1 : un seul barème par projet à une date de démarrage.
        var collision = await _priceLists.GetAll().AsNoTracking().AnyAsync(p =>
            p.ProjectId == input.ProjectId
            && p.Id != input.Id
            && !p.IsArchived
            && p.StartDate.Date == input.StartDate.Date);
        if (collision)
            throw new AppException("Une phase de ce projet démarre déjà à cette date (RG-1) — décalez la date.");

        var list = input.Id == Guid.Empty
            ? null
            : await _priceLists.GetAll()
                .Include(p => p.Lines)
                .FirstOrDefaultAsync(p => p.Id == input.Id);
        ConcurrencyArming.ArmFor(_priceLists, list, input);

        if (list is null)
        {
            list = new PriceList { Id = Guid.NewGuid(), ProjectId = input.ProjectId };
            await _priceLists.InsertAsync(list);
        }

        list.PhaseName = input.PhaseName.Trim();
        // Only the date part is stored, which matches the day-level comparisons in RG-1 and
        // ActiveOf.
        list.StartDate = input.StartDate.Date;
        // The stored lines are replaced wholesale by the submitted set. A line left out of the
        // input is dropped, not kept.
        list.Lines.Clear();
        foreach (var line in input.Lines)
        {
            // Une ligne sans prix ne dit rien : elle ne s'inscrit pas.
            if ((line.PricePerSqm is null or <= 0) && (line.FixedPrice is null or <= 0))
                continue;

            list.Lines.Add(new PriceListLine
            {
                PriceListId = list.Id,
                PropertyKind = line.PropertyKind,
                ApartmentTypeId = line.PropertyKind == PropertyKind.Apartment
                    ? line.ApartmentTypeId
                    : null,
                PricePerSqm = line.PricePerSqm,
                FixedPrice = line.FixedPrice,
            });
        }

        await _unitOfWork.SaveChangesAsync();

        var typeNames = await _apartmentTypes.GetAll()
            .AsNoTracking()
            .ToDictionaryAsync(t => t.Id, t => t.Name);
        return ToDto(list, isActive: false, typeNames);
    }

    /// <summary>Archiver, jamais supprimer : les quotations émises
    /// s'appuient sur le barème sous lequel elles ont été calculées.</summary>
    public async Task ArchiveAsync(Guid id)
    {
        // Archiving an already archived phase just sets the flag again. It does not throw.
        var list = await _priceLists.GetAll().FirstOrDefaultAsync(p => p.Id == id)
                   ?? throw new AppException("Barème introuvable.");
        list.IsArchived = true;
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>La notation cherchée dans la grille : plancher
    /// de la grille du bien → montant de la fiche du bien → barème de la phase
    /// en vigueur → prix tel quel. Une annonce est lue à son prix de vente.</summary>
    public async Task<PriceResolutionDto> ResolvePriceAsync(PropertyKind kind, Guid propertyId)
    {
        // Listings skip the grid, the property amount and the phase lines entirely. An unknown
        // listing Id yields 0 with source None.
        if (kind == PropertyKind.Listing)
        {
            var soldListing = await _listings.GetAll()
                .AsNoTracking()
                .FirstOrDefaultAsync(l => l.Id == propertyId);
            var soldPrice = soldListing is null
                ? 0m
                : QuoteAppService.ListingSalePrice(soldListing);
            return new PriceResolutionDto
            {
                EffectivePrice = soldPrice,
                Source = soldPrice > 0 ? PriceSource.ClosingQuotation : PriceSource.None,
            };
        }

        decimal? amount;
        double size;
        Guid projectId;
        Guid? apartmentTypeId;
        switch (kind)
        {
            case PropertyKind.Apartment:
                (amount, size, projectId, apartmentTypeId) = await _apartments.GetAll()
                    .AsNoTracking()
                    .Include(a => a.Floor).ThenInclude(f => f.Bloc)
                    .Where(a => a.Id == propertyId)
                    .Select(a => new ValueTuple<decimal?, double, Guid, Guid?>(
                        a.Amount, a.Size, a.Floor.Bloc.ProjectId, a.ApartmentTypeId))
                    .FirstOrDefaultAsync();
                break;
            case PropertyKind.Premise:
                (amount, size, projectId, apartmentTypeId) = await _premises.GetAll()
                    .AsNoTracking()
                    .Where(p => p.Id == propertyId)
                    .Select(p => new ValueTuple<decimal?, double, Guid, Guid?>(
                        p.TotalPrice, p.Size, p.ProjectId, null))
                    .FirstOrDefaultAsync();
                break;
            // With size 0, a per-m² line prices a parking at 0 and is passed over. Only a positive
            // fixed price on the line can apply.
            case PropertyKind.Parking: // La sous-surface n'a pas de sens sur une place.
                (amount, size, projectId, apartmentTypeId) = await _parkings.GetAll()
                    .AsNoTracking()
                    .Where(p => p.Id == propertyId)
                    .Select(p => new ValueTuple<decimal?, double, Guid, Guid?>(
                        p.TotalPrice, 0d, p.ProjectId, null))
                    .FirstOrDefaultAsync();
                break;
            // An unhandled kind gets the default tuple: null amount, zero size and an empty
            // project Id. No price list then matches, and the result is 0 with source None. An Id
            // that matches no row in the chosen table lands in the same place.
            default:
                (amount, size, projectId, apartmentTypeId) = default(ValueTuple<decimal?, double, Guid, Guid?>);
                break;
        }

        // 0. Le plancher de la grille du promoteur : le prix
        //    fixé dans la fiche du bien gagne sur tout.
        var grid = await GridReferenceAsync(kind, propertyId);
        // The grid reference is checked before the unit's own amount, so a grid value wins even
        // when the unit carries a positive amount.
        if (grid.HasValue)
            return new PriceResolutionDto
            {
                EffectivePrice = grid.Value,
                Source = PriceSource.DevelopmentGrid,
            };

        // A zero or negative amount counts as absent and falls through to the phase price list.
        if (amount is > 0)
            return new PriceResolutionDto { EffectivePrice = amount.Value, Source = PriceSource.PropertyAmount };

        // Only the project's non-archived phases are loaded. Among these, ActiveOf still drops
        // phases that have not started yet.
        var lists = await _priceLists.GetAll()
            .AsNoTracking()
            .Include(p => p.Lines)
            .Where(p => p.ProjectId == projectId && !p.IsArchived)
            .ToListAsync();
        var active = ActiveOf(lists);

        // The first matching line is used. Apartments must also match on type, so a line with a
        // null type matches only an apartment whose own type is null.
        var line = active?.Lines.FirstOrDefault(l =>
            l.PropertyKind == kind &&
            (kind != PropertyKind.Apartment || l.ApartmentTypeId == apartmentTypeId));
        if (line is not null)
        {
            // A positive fixed price wins over the per-m² rate. Otherwise the price is rate × size
            // rounded to 2 decimals. For example, 2,500.00 × 73.4 m² gives 183,500.00.
            var value = line.FixedPrice is > 0
                ? line.FixedPrice.Value
                : Math.Round((line.PricePerSqm ?? 0m) * (decimal)size, 2);
            // A line that works out to zero falls through to source None. It is not reported as a
            // price-list price.
            if (value > 0)
                return new PriceResolutionDto
                {
                    EffectivePrice = value,
                    Source = PriceSource.PriceList,
                    PhaseName = active!.PhaseName,
                };
        }

        // When this line is reached, the amount is null, zero or negative. Null becomes 0; a
        // non-positive amount is returned as stored.
        return new PriceResolutionDto { EffectivePrice = amount ?? 0m, Source = PriceSource.None };
    }

    /// <summary>Le plancher de la grille du promoteur pour un bien, s'il en
    /// existe un : le prix de référence fixé dans la fiche du
    /// bien, sinon le taux au m² du projet (local), sinon le forfait par place
    /// (parking). Les autres biens n'en portent pas.</summary>
    private async Task<decimal?> GridReferenceAsync(PropertyKind kind, Guid propertyId)
    {
        switch (kind)
        {
            case PropertyKind.Premise:
            {
                var premise = await _premises.GetAll()
                    .AsNoTracking()
                    .Include(candidate => candidate.Project)
                    .FirstOrDefaultAsync(candidate => candidate.Id == propertyId);
                // The reference is derived from the unit's own reference price and the project's
                // per-m² rate times the premise size. UnitPricing.Reference picks between them. A
                // premise that is not found yields null, so the grid step is skipped.
                return premise is null
                    ? null
                    : UnitPricing.Reference(
                        premise.ReferencePrice,
                        UnitPricing.ReferenceByArea(premise.Project?.ReferencePriceByM2, premise.Size));
            }
            case PropertyKind.Parking:
            {
                var parking = await _parkings.GetAll()
                    .AsNoTracking()
                    .Include(candidate => candidate.Project)
                    .FirstOrDefaultAsync(candidate => candidate.Id == propertyId);
                // Parkings combine their own reference price with the project's flat per-space
                // rate, and a missing row yields null.
                return parking is null
                    ? null
                    : UnitPricing.Reference(
                        parking.ReferencePrice,
                        UnitPricing.ReferenceByUnit(parking.Project?.ReferencePriceByParking));
            }
            default:
                return null;
        }
    }

    /// <summary>Le plafond de l'utilisateur courant : le plus
    /// haut de ses rôles ; aucun rôle plafonné, la clause ne le gêne pas.</summary>
    public async Task<decimal?> GetDiscountCapForCurrentUserAsync()
    {
        // With no session user, the lookup uses Id 0.
        var me = AppSession.UserId ?? 0;
        var roleIds = await _userRoles.GetAll()
            .AsNoTracking()
            .Where(r => r.UserId == me)
            .Select(r => r.RoleId)
            .ToListAsync();
        // Null means no cap applies. The same result comes from having no roles and from having
        // roles without any cap.
        if (roleIds.Count == 0)
            return null;
        var caps = await _caps.GetAll()
            .AsNoTracking()
            .Where(c => roleIds.Contains(c.RoleId))
            .Select(c => c.MaxDiscountPercent)
            .ToListAsync();
        // With several capped roles, the most generous cap applies. For example, caps of 5 and 12
        // give 12.
        return caps.Count == 0 ? null : caps.Max();
    }

    /// <summary>Tous les plafonds déclarés, la vue de l'écran des rôles.</summary>
    public Task<List<RoleDiscountCap>> GetDiscountCapsAsync() =>
        _caps.GetAll()
            .AsNoTracking()
            .OrderBy(c => c.RoleId)
            .ToListAsync();

    /// <summary>Déclarer (ou reprendre) le plafond d'un rôle.</summary>
    public async Task SaveDiscountCapAsync(long roleId, decimal maxDiscountPercent)
    {
        // Both bounds are inclusive: 0 and 100 are accepted.
        if (maxDiscountPercent is < 0 or > 100)
            throw new AppException("Un plafond de remise vit entre 0 et 100 %.");

        // Each role has at most one cap row. Saving again updates that row rather than adding a
        // second one.
        var cap = await _caps.GetAll().FirstOrDefaultAsync(c => c.RoleId == roleId);
        if (cap is null)
        {
            cap = new RoleDiscountCap { Id = Guid.NewGuid(), RoleId = roleId };
            await _caps.InsertAsync(cap);
        }
        cap.MaxDiscountPercent = maxDiscountPercent;
        await _unitOfWork.SaveChangesAsync();
    }

    private static PriceListDto ToDto(
        PriceList list,
        bool isActive,
        IReadOnlyDictionary<Guid, string> typeNames) => new()
    {
        Id = list.Id,
        RowVersion = list.RowVersion,
        ProjectId = list.ProjectId,
        PhaseName = list.PhaseName,
        StartDate = list.StartDate,
        IsArchived = list.IsArchived,
        IsActive = isActive,
        Lines = list.Lines.Select(line => new PriceListLineDto
        {
            Id = line.Id,
            PropertyKind = line.PropertyKind,
            ApartmentTypeId = line.ApartmentTypeId,
            ApartmentTypeName = line.ApartmentTypeId is { } typeId
                ? typeNames.GetValueOrDefault(typeId)
                : null,
            PricePerSqm = line.PricePerSqm,
            FixedPrice = line.FixedPrice,
        }).ToList(),
    };
}
