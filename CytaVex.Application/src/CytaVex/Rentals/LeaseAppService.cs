using System.Linq.Expressions;
using CytaVex.Accounting;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Clients;
using CytaVex.Domain;
using CytaVex.Infrastructure;
using CytaVex.Listings;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Rentals;

/// <summary>
/// Baux : saisie, activation avec échéancier, congé, fin, renouvellement,
/// encaissement des loyers et règlement de la caution.
/// </summary>
public class LeaseAppService : AppServiceBase, ILeaseAppService
{
    private readonly IRepository<Lease, Guid> _leases;
    private readonly IRepository<LeaseRent, Guid> _rents;
    private readonly IRepository<Client, Guid> _clients;
    private readonly IRepository<Listing, Guid> _listings;
    private readonly INumberSequenceService _numbers;
    private readonly ICashierAppService _cashiers;
    private readonly IRentArrearsAppService _arrears;
    private readonly IOwnerAccountService _ownerAccounts;
    private readonly IRepository<CytaVex.Accounting.Account, Guid> _accounts;
    private readonly IUnitOfWork _unitOfWork;

public LeaseAppService(
        IRepository<Lease, Guid> leases,
        IRepository<LeaseRent, Guid> rents,
        IRepository<Client, Guid> clients,
        IRepository<Listing, Guid> listings,
        IRepository<CytaVex.Accounting.Account, Guid> accounts,
        INumberSequenceService numbers,
        ICashierAppService cashiers,
        IOwnerAccountService ownerAccounts,
        IRentArrearsAppService arrears,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _arrears = arrears;
        _leases = leases;
        _rents = rents;
        _clients = clients;
        _listings = listings;
        _accounts = accounts;
        _numbers = numbers;
        _cashiers = cashiers;
        _ownerAccounts = ownerAccounts;
        _unitOfWork = unitOfWork;
    }

    public async Task<List<LeaseDto>> GetAllAsync(
        LeaseStatus? status = null,
        Guid? tenantId = null,
        Guid? listingId = null)
    {
        var query = _leases.GetAll().AsNoTracking();
        if (status.HasValue)
        {
            // The filter values are copied into locals so the query captures plain values rather
            // than the nullable arguments.
            var wanted = status.Value;
            query = query.Where(l => l.Status == wanted);
        }
        if (tenantId.HasValue)
        {
            var tenant = tenantId.Value;
            query = query.Where(l => l.TenantId == tenant);
        }
        if (listingId.HasValue)
        {
            var listing = listingId.Value;
            query = query.Where(l => l.ListingId == listing);
        }

        var leases = await query.OrderByDescending(l => l.StartDate).ToListAsync();

        // Les loyers de tous ces baux en une requête, regroupés ici.
        var ids = leases.Select(l => l.Id).ToList();
        // With no leases, the id list is empty and the query returns no rents.
        var rents = await _rents.GetAll().AsNoTracking()
            .Where(r => ids.Contains(r.LeaseId))
            .Select(r => new { r.LeaseId, r.DueDate, r.Amount, r.PaidAmount, r.Status })
            .ToListAsync();

        var today = DateTime.Today;
        return leases.Select(lease =>
        {
            var mine = rents.Where(r => r.LeaseId == lease.Id).ToList();
            var map = Map(lease);
            map.RentCount = mine.Count;
            // Overdue is what remains on unpaid rents whose due date is before today. A rent of
            // 500 with 200 paid and due yesterday adds 300.
            map.OverdueTotal = mine
                .Where(r => r.Status != RentStatus.Paid && r.DueDate.Date < today)
                .Sum(r => r.Amount - r.PaidAmount);
            return map;
        }).ToList();
    }

    public async Task<LeaseDto?> GetAsync(Guid id)
    {
        var lease = await _leases.FirstOrDefaultAsync(l => l.Id == id);
        return lease == null ? null : Map(lease);
    }

    /// <summary>
    /// Crée ou modifie un <c>Draft</c>. Un brouillon n'a pas encore
    /// d'échéancier : on peut le reprendre librement. Une fois activé, il
    /// n'est plus modifiable — les loyers émis, on ne les rejoue pas.
    /// </summary>
    public async Task<LeaseDto> SaveAsync(SaveLeaseDto input)
    {
        Validate(input);

        Lease lease;
        if (input.Id is Guid id)
        {
            var existing = await _leases.FirstOrDefaultAsync(l => l.Id == id);
            lease = existing ?? throw new AppException("LeaseNotFound");
            // The concurrency arming is done as soon as the lease is loaded, before the Draft
            // check and before any field is changed.
            ConcurrencyArming.ArmFor(_leases, lease, input);

            if (lease.Status != LeaseStatus.Draft)
                throw new AppException("LeaseNotDraft");
        }
        else
        {
            lease = new Lease
            {
                Id = Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId,
                Number = await _numbers.NextAsync("BAIL")
            };
            await _leases.InsertAsync(lease);
        }

        var tenant = await _clients.FirstOrDefaultAsync(c => c.Id == input.TenantId)
            ?? throw new AppException("LeaseTenantRequired");
        lease.TenantId = tenant.Id;
        // Trim removes the stray space left when either name part is empty.
        lease.TenantName = (tenant.FirstName + " " + tenant.LastName).Trim();
        lease.PropertyLabel = input.PropertyLabel.Trim();
        lease.PropertyKind = input.PropertyKind;
        lease.PropertyId = input.PropertyId;
        lease.Periodicity = input.Periodicity;
        lease.ListingId = input.ListingId;
        lease.StartDate = input.StartDate.Date;
        lease.DurationMonths = input.DurationMonths;
        lease.MonthlyRent = input.MonthlyRent;
        lease.MonthlyCharges = input.MonthlyCharges;
        // The due day is clamped to 1–31, so 0 becomes 1 and 40 becomes 31.
        lease.DueDayOfMonth = Math.Clamp(input.DueDayOfMonth, 1, 31);
        lease.DepositMonths = input.DepositMonths;
        // The deposit is always recomputed from the rent and never taken as typed. A rent of 650
        // with 2 deposit months gives 1300.00.
        lease.DepositAmount = Math.Round(input.MonthlyRent * input.DepositMonths, 2);
        lease.AnnualIndexationPercent = input.AnnualIndexationPercent;
        lease.ExitMonthInFull = input.ExitMonthInFull;

        await _unitOfWork.SaveChangesAsync();
        return Map(lease);
    }

    public async Task DeleteAsync(Guid id)
    {
        var lease = await _leases.FirstOrDefaultAsync(l => l.Id == id)
            ?? throw new AppException("LeaseNotFound");

        if (lease.Status != LeaseStatus.Draft)
            throw new AppException("LeaseNotDraft");

        await _leases.DeleteAsync(lease);
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Active un bail et émet son échéancier. Tout ou rien : si un seul loyer
    /// ne peut pas être écrit, on n'écrit pas le reste non plus.
    /// </summary>
    public async Task<LeaseDto> ActivateAsync(Guid id)
    {
        var lease = await _leases.FirstOrDefaultAsync(l => l.Id == id)
            ?? throw new AppException("LeaseNotFound");

        if (lease.Status != LeaseStatus.Draft)
            throw new AppException("LeaseAlreadyActivated");

        if (lease.TenantId == Guid.Empty || string.IsNullOrWhiteSpace(lease.PropertyLabel))
            throw new AppException("LeaseTenantAndPropertyRequired");

        if (lease.MonthlyRent <= 0)
            throw new AppException("LeaseRentRequired");

        if (lease.DurationMonths < 1)
            throw new AppException("LeaseDurationRequired");

        // Pas d'activation plus de trois mois avant le début du bail.
        if (lease.StartDate > DateTime.Today.AddMonths(3))
            throw new AppException("LeaseStartTooFar");

        // The overlap check runs before any rent is generated, so an overlapping lease throws with
        // nothing inserted.
        await EnsureNoOverlapAsync(lease);

        var schedule = RentScheduleGenerator.Generate(
            lease.StartDate, lease.DurationMonths, lease.MonthlyRent,
            lease.MonthlyCharges, lease.DueDayOfMonth, lease.AnnualIndexationPercent,
            lease.Periodicity);

        foreach (var generated in schedule)
        {
            await _rents.InsertAsync(new LeaseRent
            {
                Id = Guid.NewGuid(),
                CompanyId = lease.CompanyId,
                LeaseId = lease.Id,
                Period = generated.Period,
                DueDate = generated.DueDate,
                Amount = generated.Amount,
                IsProrated = generated.IsProrated,
                MonthsCovered = LeaseTerms.MonthsPer(lease.Periodicity)
            });
        }

        // The status is set before the listing update. The update itself only touches the listing,
        // not the lease.
        lease.Status = LeaseStatus.Active;

        // Le lien listing ⇒ disponibilité : un bail activé met le bien en
        // location, sans que le gérant ait à y penser.
        await SetListingAvailabilityAsync(lease, ListingAvailabilityType.Rented);

        lease.ActivatedAt = DateTime.Now;

        await _unitOfWork.SaveChangesAsync();
        return Map(lease);
    }

    /// <summary>
    /// Aligne la disponibilité du bien lié sur l'état du bail. Ne libère le
    /// bien que s'il n'y a plus d'autre bail actif dessus — deux baux peuvent
    /// référencer le même listing, et celui qui rend le bien ne doit pas
    /// remettre en ligne un logement que l'autre occupe encore.
    /// </summary>
    private async Task SetListingAvailabilityAsync(Lease lease, ListingAvailabilityType availability)
    {
        if (lease.ListingId is not Guid listingId) return;

        if (availability == ListingAvailabilityType.Free)
        {
            var othersActive = await _leases.GetAll().AsNoTracking()
                .AnyAsync(l => l.Id != lease.Id
                            && l.ListingId == listingId
                            && l.Status == LeaseStatus.Active);
            // Another active lease on the same listing keeps it rented. The query reads the store,
            // so this lease's own status change is not seen, and this lease is excluded by id
            // anyway.
            if (othersActive) return;
        }

        var listing = await _listings.GetAll().FirstOrDefaultAsync(l => l.Id == listingId);
        // A listing id that no longer matches a listing is ignored rather than treated as an
        // error.
        if (listing is null) return;

        listing.Availability = availability;
    }

    /// <summary>
    /// Met fin au bail à la date demandée. Les loyers dus après cette date ne
    /// servent plus à rien : on les retire.
    /// </summary>
    public async Task<LeaseDto> TerminateAsync(Guid id, DateTime date, string reason)
    {
        if (string.IsNullOrWhiteSpace(reason))
            throw new AppException("LeaseTerminationReasonRequired");

        var lease = await _leases.FirstOrDefaultAsync(l => l.Id == id)
            ?? throw new AppException("LeaseNotFound");

        if (lease.Status != LeaseStatus.Active)
            throw new AppException("LeaseNotActive");

        // A notice already trimmed the schedule to its effective date; trimming again to the
        // same date would prorate the exit month twice.
        if (lease.NoticeEffectiveAt != date.Date)
            await TrimScheduleToAsync(lease, date);

        lease.Status = LeaseStatus.Terminated;
        lease.TerminatedAt = date.Date;
        lease.TerminationReason = reason.Trim();

        // Plus personne ne l'occupe : le logement redevient disponible.
        await SetListingAvailabilityAsync(lease, ListingAvailabilityType.Free);

        await _unitOfWork.SaveChangesAsync();
        return Map(lease);
    }

    /// <summary>
    /// Congé donné : le bail reste actif jusqu'à sa date d'effet. On enregistre
    /// ici la date de réception et la date d'effet du congé.
    /// </summary>
    public async Task<LeaseDto> GiveNoticeAsync(Guid id, DateTime receivedAt, DateTime effectiveAt)
    {
        var lease = await _leases.FirstOrDefaultAsync(l => l.Id == id)
            ?? throw new AppException("LeaseNotFound");

        if (lease.Status != LeaseStatus.Active)
            throw new AppException("LeaseNotActive");

        // Same-day receipt and effect are allowed; only an effect date before the receipt date is
        // refused.
        if (effectiveAt.Date < receivedAt.Date)
            throw new AppException("LeaseNoticeEffectBeforeReceipt");

        lease.NoticeReceivedAt = receivedAt.Date;
        lease.NoticeEffectiveAt = effectiveAt.Date;

        // La fin réelle devient connue tout de suite : inutile d'attendre que
        // la date d'effet soit atteinte pour ne plus émettre de loyers.
        await TrimScheduleToAsync(lease, effectiveAt.Date);

        await _unitOfWork.SaveChangesAsync();
        return Map(lease);
    }

    /// <summary>
    /// Ferme, d'un coup, tous les baux actifs dont le préavis a atteint sa
    /// date d'effet.
    /// </summary>
    /// <returns>Le nombre de baux fermés.</returns>
    public async Task<int> TerminateDueNoticesAsync(DateTime? today = null)
    {
        // Only the date part is kept, so a passed-in time of day does not move the cut-off.
        var reference = (today ?? DateTime.Today).Date;

        // The strict "<" means a notice taking effect today is closed on the next run, not on the
        // day itself.
        var due = await _leases.GetAll()
            .Where(l => l.Status == LeaseStatus.Active
                     && l.NoticeEffectiveAt != null
                     && l.NoticeEffectiveAt < reference)
            .ToListAsync();

        // Each lease goes through TerminateAsync, which saves on its own. If one lease throws, the
        // loop stops, and the leases already closed stay closed.
        foreach (var lease in due)
            await TerminateAsync(lease.Id, lease.NoticeEffectiveAt!.Value,
                "Congé du locataire — préavis arrivé à effet");

        return due.Count;
    }

    /// <summary>
    /// Retire les loyers dus au-delà de la date donnée — sauf ceux que le
    /// locataire a déjà réglés, même en partie, qui restent un fait comptable.
    /// </summary>
    private async Task TrimScheduleToAsync(Lease lease, DateTime date)
    {
        // Trimming works on whole months: any rent whose period starts after the first day of the
        // end date's month is dropped, and the end month itself is kept and prorated below. For
        // example, an end date of 20 March gives a cut-off of 1 March, so April onwards is
        // removed.
        var from = new DateTime(date.Year, date.Month, 1);

        // Rents with any payment on them are never removed, even when they fall after the end
        // date, because the money received stays recorded against them.
        var stale = await _rents.GetAll()
            .Where(r => r.LeaseId == lease.Id
                     && r.Period > from
                     && r.PaidAmount == 0)
            .ToListAsync();

        _rents.RemoveRange(stale);

        // Le mois en cours, lui, se paie au prorata des jours effectivement
        // passés dans les lieux — sauf « mois complet de sortie », où il reste
        // dû en entier.
        if (lease.ExitMonthInFull) return;

        var thisMonth = await _rents.GetAll()
            .FirstOrDefaultAsync(r => r.LeaseId == lease.Id && r.Period == from);

        if (thisMonth == null || thisMonth.Status == RentStatus.Paid) return;

        var daysInMonth = DateTime.DaysInMonth(date.Year, date.Month);

        // Période à laquelle le bail se superpose dans ce mois (début/fin
        // peuvent tomber en milieu de mois).
        var coverageStart = lease.StartDate.Year == date.Year && lease.StartDate.Month == date.Month
            ? lease.StartDate.Day
            : 1;
        var coverageEnd = lease.EndDate.Year == date.Year && lease.EndDate.Month == date.Month
            ? lease.EndDate.Day
            : daysInMonth;

        // Both bounds are inclusive, so a lease running from the 10th to the end of a 30-day month
        // covers 21 days. The floor of 1 keeps the division below from being by zero.
        var daysCovered = Math.Max(1, coverageEnd - coverageStart + 1);
        // The clamp keeps the days stayed between 0 and the days covered. An end date before the
        // coverage start gives 0, and an end date past the coverage end gives the whole month.
        var daysStayed = Math.Clamp(date.Day - coverageStart + 1, 0, daysCovered);

        // Worked example: a rent of 700 with 11 of 21 days stayed gives 700 × 11 / 21 = 366.666…,
        // which rounds to 366.67. Midpoints round away from zero.
        var prorated = Math.Round(
            thisMonth.Amount * daysStayed / daysCovered,
            2, MidpointRounding.AwayFromZero);

        // A zero share with nothing paid leaves no rent to keep for this month, so the row is
        // dropped like the later ones.
        if (prorated <= 0 && thisMonth.PaidAmount == 0)
            _rents.RemoveRange(new[] { thisMonth });
        else
        {
            // The amount is never cut below what was already paid. A tenant who paid 500 against a
            // prorated 366.67 keeps a 500 rent, and that rent is then marked paid.
            thisMonth.Amount = Math.Max(prorated, thisMonth.PaidAmount);
            thisMonth.IsProrated = true;

            // The Amount > 0 test stops a zero rent from being marked paid with a payment date.
            if (thisMonth.PaidAmount >= thisMonth.Amount && thisMonth.Amount > 0)
            {
                thisMonth.Status = RentStatus.Paid;
                thisMonth.PaidAt ??= DateTime.Now;
            }
        }
    }

    public async Task<LeaseDto> RenewAsync(Guid id, int durationMonths)
    {
        var previous = await _leases.FirstOrDefaultAsync(l => l.Id == id)
            ?? throw new AppException("LeaseNotFound");

        // Seul un bail actif ou expiré se renouvelle ; un bail résilié ou
        // encore en brouillon, non.
        if (previous.Status != LeaseStatus.Active && previous.Status != LeaseStatus.Expired)
            throw new AppException("LeaseNotRenewable");

        var renewed = new Lease
        {
            Id = Guid.NewGuid(),
            CompanyId = previous.CompanyId,
            Number = await _numbers.NextAsync("BAIL"),
            TenantId = previous.TenantId,
            TenantName = previous.TenantName,
            PropertyLabel = previous.PropertyLabel,
            PropertyKind = previous.PropertyKind,
            PropertyId = previous.PropertyId,
            ListingId = previous.ListingId,
            StartDate = previous.EndDate.AddDays(1),
            DurationMonths = durationMonths < 1 ? previous.DurationMonths : durationMonths,
            MonthlyRent = previous.MonthlyRent,
            MonthlyCharges = previous.MonthlyCharges,
            Periodicity = previous.Periodicity,
            DueDayOfMonth = previous.DueDayOfMonth,
            DepositMonths = previous.DepositMonths,
            DepositAmount = previous.DepositAmount,
            AnnualIndexationPercent = previous.AnnualIndexationPercent,
            ExitMonthInFull = previous.ExitMonthInFull,
            // Garder le lien vers le bail d'origine.
            RenewedFromLeaseId = previous.Id,
            // Brouillon : le gérant vérifie (taux d'indexation notamment), puis
            // valide — c'est la méthode Activate qui émet l'échéancier.
            Status = LeaseStatus.Draft
        };

        await _leases.InsertAsync(renewed);
        await _unitOfWork.SaveChangesAsync();
        return Map(renewed);
    }

    /// <summary>
    /// Échéancier d'un bail, loyer par loyer, avec ce qui reste dû et ce qui
    /// est en retard.
    /// </summary>
    public async Task<List<LeaseRentDto>> GetRentsAsync(Guid leaseId)
    {
        var today = DateTime.Today;

        var rents = await _rents.GetAll().AsNoTracking()
            .Where(r => r.LeaseId == leaseId)
            .OrderBy(r => r.DueDate)
            .ToListAsync();

        return rents.Select(rent => new LeaseRentDto
        {
            Id = rent.Id,
            Period = rent.Period,
            DueDate = rent.DueDate,
            Amount = rent.Amount,
            PaidAmount = rent.PaidAmount,
            Remaining = rent.Amount - rent.PaidAmount,
            Status = rent.Status,
            IsProrated = rent.IsProrated,
            IsOverdue = rent.Status != RentStatus.Paid && rent.DueDate.Date < today,
            PaidAt = rent.PaidAt,
            CashierId = rent.CashierId,
            MonthsCovered = rent.MonthsCovered < 1 ? 1 : rent.MonthsCovered
        }).ToList();
    }

    /// <summary>
    /// Tous les loyers d'un mois civil, tous baux confondus, avec le locataire
    /// et le bien de chacun. Les impayés d'abord, puis par échéance.
    /// </summary>
    public async Task<List<MonthRentDto>> GetMonthRentsAsync(int year, int month)
    {
        var period = new DateTime(year, month, 1);
        var today = DateTime.Today;

        // Un seul aller-retour : pas de boucle qui ferait une requête par bail.
        var rows = await _rents.GetAll().AsNoTracking()
            .Where(r => r.Period == period)
            .Join(
                _leases.GetAll().AsNoTracking(),
                rent => rent.LeaseId,
                lease => lease.Id,
                (rent, lease) => new { rent, lease })
            .ToListAsync();

        return rows
            .Select(row => new MonthRentDto
            {
                Id = row.rent.Id,
                LeaseId = row.lease.Id,
                LeaseNumber = row.lease.Number,
                TenantId = row.lease.TenantId,
                TenantName = row.lease.TenantName,
                PropertyLabel = row.lease.PropertyLabel,
                ListingId = row.lease.ListingId,
                Period = row.rent.Period,
                DueDate = row.rent.DueDate,
                Amount = row.rent.Amount,
                PaidAmount = row.rent.PaidAmount,
                Remaining = row.rent.Amount - row.rent.PaidAmount,
                Status = row.rent.Status,
                IsProrated = row.rent.IsProrated,
                IsOverdue = row.rent.Status != RentStatus.Paid && row.rent.DueDate.Date < today
            })
            .OrderBy(row => row.Status == RentStatus.Paid)
            .ThenBy(row => row.DueDate)
            .ThenBy(row => row.TenantName)
            .ToList();
    }

    /// <summary>
    /// Règle un loyer (en tout ou partie) et en passe la recette en caisse :
    /// recette client du mode choisi, imputée au locataire et au bien.
    /// </summary>
    public async Task<LeaseRentDto> SettleRentAsync(
        Guid rentId,
        decimal amount,
        CashierType method = CashierType.Cash,
        Guid? cashierId = null)
    {
        if (amount <= 0)
            throw new AppException("RentPaymentMustBePositive");

        var rent = await _rents.FirstOrDefaultAsync(r => r.Id == rentId)
            ?? throw new AppException("RentNotFound");

        if (rent.Status == RentStatus.Paid)
            throw new AppException("RentAlreadyPaid");

        var lease = await _leases.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(l => l.Id == rent.LeaseId);

        var accountId = await ManagedOwnerAccountIdAsync(lease?.ListingId);

        // Sans écriture de caisse fournie, l'encaissement crée la sienne,
        // imputée au locataire et au bien.
        var receipt = cashierId is Guid provided
            ? provided
            : (await _cashiers.CreateAsync(new CreateCashierDto
            {
                CashierType = method,
                Date = DateTime.Now.Date,
                Amount = amount,
                TransactionType = TransactionType.Debit,
                EntityType = CashierEntityType.Client,
                EntityId = lease?.TenantId,
                // Imputé sur le compte des propriétaires gérés, si le bien est
                // en gestion.
                AccountId = accountId,
                PropertyType = lease?.ListingId is null ? null : CashierPropertyType.Residential,
                PropertyId = lease?.ListingId,
                Comment = $"{lease?.Number} — {rent.Period:MM/yyyy}"
            })).Id;

        // The paid amount is capped at the rent. Paying 300 on a rent of 500 that already has 300
        // paid leaves 500 paid with status Paid.
        rent.PaidAmount = Math.Min(rent.Amount, rent.PaidAmount + amount);
        rent.Status = rent.PaidAmount >= rent.Amount ? RentStatus.Paid : RentStatus.Partial;
        rent.CashierId = receipt;

        if (rent.Status == RentStatus.Paid)
            rent.PaidAt = DateTime.Now;

        // The rent is saved before the owner-account and arrears calls. If those calls fail, the
        // payment stays recorded on the rent.
        await _unitOfWork.SaveChangesAsync();

        // Le montant encaissé est porté au compte du propriétaire.
        await _ownerAccounts.RecordRentCollectionAsync(
            rent.Id, amount, DateTime.Today, receipt);

        // Les relances du locataire devenues sans objet sont closes.
        await _arrears.CloseSettledRemindersAsync(lease?.TenantId);

        return new LeaseRentDto
        {
            Id = rent.Id,
            Period = rent.Period,
            DueDate = rent.DueDate,
            Amount = rent.Amount,
            PaidAmount = rent.PaidAmount,
            Remaining = rent.Amount - rent.PaidAmount,
            Status = rent.Status,
            IsProrated = rent.IsProrated,
            IsOverdue = rent.Status != RentStatus.Paid && rent.DueDate.Date < DateTime.Today,
            PaidAt = rent.PaidAt,
            CashierId = rent.CashierId,
            MonthsCovered = rent.MonthsCovered < 1 ? 1 : rent.MonthsCovered
        };
    }

    /// <summary>
    /// Le compte global des propriétaires — mais seulement si le bien fait
    /// partie de la gestion (mode géré). Pour un bien en location directe, il
    /// n'y a pas de compte propriétaire et le loyer reste une simple recette
    /// de trésorerie.
    /// </summary>
    private async Task<Guid?> ManagedOwnerAccountIdAsync(Guid? listingId)
    {
        if (listingId is null) return null;

        var listing = await _listings.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(l => l.Id == listingId.Value);
        // A listing that cannot be found counts as not managed, so no owner account is used.
        if (listing?.ManagementMode != ListingManagementMode.Managed)
            return null;

        const string code = "467"; // compte global locataires et charges locatives à encaisser
        var global = await _accounts.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(a => a.Code == code);
        return global?.Id;
    }

    private async Task EnsureNoOverlapAsync(Lease lease)
    {
        var others = await _leases.GetAll().AsNoTracking()
            .Where(l => l.Id != lease.Id && l.Status == LeaseStatus.Active)
            .ToListAsync();

        // Date ranges are compared inclusively. A lease starting on the very day another ends
        // counts as an overlap, but one starting the next day does not.
        var overlap = others.FirstOrDefault(other =>
            SamePropertyAs(other, lease)
            && lease.StartDate <= other.EndDate
            && other.StartDate <= lease.EndDate);

        if (overlap != null)
            throw new AppException("LeaseOverlapsAnother");
    }

    private static bool SamePropertyAs(Lease a, Lease b)
    {
        // Le lien vers le bien gagne sur le libellé libre : deux baux pointant
        // le même Listing occupent le même logement, même avec des libellés
        // différents (« Appartement 2, 1er étage » vs « Appart 2nd »).
        if (a.ListingId is not null && b.ListingId is not null)
            return a.ListingId == b.ListingId;
        if (a.PropertyId is not null && b.PropertyId is not null)
            return a.PropertyId == b.PropertyId;

        return LeaseTerms.SameLabel(a.PropertyLabel, b.PropertyLabel);
    }

    private static void Validate(SaveLeaseDto input)
    {
        if (input.TenantId == Guid.Empty)
            throw new AppException("LeaseTenantRequired");
        if (string.IsNullOrWhiteSpace(input.PropertyLabel))
            throw new AppException("LeasePropertyRequired");
        if (input.MonthlyRent <= 0)
            throw new AppException("LeaseRentRequired");
        if (input.DurationMonths < 1)
            throw new AppException("LeaseDurationRequired");
    }

    /// <summary>
    /// L'issue de la caution à la sortie : restituée par la caisse, ou retenue
    /// contre les dégâts (motif obligatoire).
    /// </summary>
    public async Task<LeaseDto> SettleDepositAsync(Guid leaseId, DepositOutcome outcome, string? note)
    {
        var lease = await _leases.FirstOrDefaultAsync(l => l.Id == leaseId)
            ?? throw new AppException("LeaseNotFound");

        if (lease.Status is not (LeaseStatus.Terminated or LeaseStatus.Expired))
            throw new AppException("LeaseDepositNeedsEndedLease");

        // Only a refund is final. A withholding, or None, can be settled again later, for instance
        // turned into a refund.
        if (lease.DepositOutcome == DepositOutcome.Refunded)
            throw new AppException("LeaseDepositAlreadySettled");

        if (outcome == DepositOutcome.WithheldForDamages && string.IsNullOrWhiteSpace(note))
            throw new AppException("LeaseDepositWithheldNeedsReason");

        if (outcome == DepositOutcome.Refunded)
        {
            // A refund needs a positive deposit; otherwise no cash entry would be written.
            if (lease.DepositAmount <= 0)
                throw new AppException("LeaseDepositNothingToRefund");

            var refund = await _cashiers.CreateAsync(new CreateCashierDto
            {
                CashierType = CashierType.Cash,
                TransactionType = TransactionType.Credit,
                Amount = lease.DepositAmount,
                Date = DateTime.Today,
                PropertyType = lease.ListingId is null ? null : CashierPropertyType.Residential,
                PropertyId = lease.ListingId,
                Comment = $"Caution rendue — bail {lease.Number}, {lease.TenantName}"
            });
            lease.DepositCashierId = refund.Id;
        }

        lease.DepositOutcome = outcome;
        lease.DepositNote = string.IsNullOrWhiteSpace(note) ? null : note.Trim();
        // Choosing None clears the settlement date, which reopens the deposit.
        lease.DepositSettledAt = outcome == DepositOutcome.None ? null : DateTime.Today;

        await _unitOfWork.SaveChangesAsync();
        return Map(lease);
    }

    private static LeaseDto Map(Lease lease) => new()
    {
        Id = lease.Id,
        RowVersion = lease.RowVersion,
        Number = lease.Number,
        TenantId = lease.TenantId,
        TenantName = lease.TenantName,
        PropertyLabel = lease.PropertyLabel,
        PropertyKind = lease.PropertyKind,
        PropertyId = lease.PropertyId,
        Periodicity = lease.Periodicity,
        ListingId = lease.ListingId,
        StartDate = lease.StartDate,
        EndDate = lease.EndDate,
        DurationMonths = lease.DurationMonths,
        MonthlyRent = lease.MonthlyRent,
        MonthlyCharges = lease.MonthlyCharges,
        DueDayOfMonth = lease.DueDayOfMonth,
        DepositAmount = lease.DepositAmount,
        AnnualIndexationPercent = lease.AnnualIndexationPercent,
        ExitMonthInFull = lease.ExitMonthInFull,
        Status = lease.Status,
        NoticeReceivedAt = lease.NoticeReceivedAt,
        NoticeEffectiveAt = lease.NoticeEffectiveAt,
        TerminatedAt = lease.TerminatedAt,
        TerminationReason = lease.TerminationReason,
        RenewedFromLeaseId = lease.RenewedFromLeaseId,
        DepositOutcome = lease.DepositOutcome,
        DepositNote = lease.DepositNote,
        DepositSettledAt = lease.DepositSettledAt
    };
}
