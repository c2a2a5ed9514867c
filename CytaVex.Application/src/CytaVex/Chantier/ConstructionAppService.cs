/*
 * Tracks construction work whose phases, tasks, milestones, time entries, stock movements, site
 * reports and receptions each point at an owner through a carrier kind and id. A site can be
 * opened on its own, owning its records under the kind "site", and later have all of them moved to
 * a promotion or listing, after which it drops out of the standalone list. Phase planning and
 * weights are edited per carrier, and the weights of one carrier must total 100. Overall progress
 * is built from every carrier's phases, their tasks and the earliest unreached milestone. Reaching
 * a milestone sets the due dates of linked instalments and writes CRM notes, and undoing it is
 * refused once billing, reminders or a final invoice exist.
 */
using CytaVex.Carriers;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Domain;
using CytaVex.Listings;
using CytaVex.Notifications;
using CytaVex.Projects;
using CytaVex.Purchases;
using CytaVex.Sales;
using CytaVex.Suppliers;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Chantier;

/// <summary>
/// Suivi de chantier par transporteur simple : la phase, la
/// tâche et le jalon portent leur porteur en <c>(CarrierType, CarrierId)</c>. La liaison à
/// une promotion ou une fiche se fait par porteur, la liaison d'un achat de matière passe
/// par le fournisseur et l'avancement s'agrège toujours depuis les tâches.
/// </summary>
public partial class ConstructionAppService : AppServiceBase, IConstructionAppService
{
    private readonly IRepository<ConstructionPhase, Guid> _phases;
    private readonly IRepository<ConstructionTask, Guid> _tasks;
    private readonly IRepository<ConstructionMilestone, Guid> _milestones;
    private readonly IRepository<Project, Guid> _projects;
    private readonly IRepository<Listing, Guid> _listings;
    private readonly IRepository<ConstructionSite, Guid> _sites;
    /// <summary>
    /// Turns a carrier reference into a display name. Here it is only used to label each progress
    /// row.
    /// </summary>
    private readonly ICarrierRegistry _carriers;
    private readonly IRepository<Supplier, Guid> _suppliers;
    private readonly IRepository<SupplierPaymentDue, Guid> _supplierDues;
    private readonly IRepository<ScheduleApartment, Guid> _instalments;
    private readonly IRepository<Bloc, Guid> _blocs;
    private readonly IPartyInteractionAppService _interactions;
    private readonly IRepository<ConstructionMilestoneOrder, Guid> _milestoneOrders;
    private readonly IRepository<PurchaseOrder, Guid> _orders;
    private readonly IRepository<Agenda.Agenda, Guid> _agendas;
    private readonly IRepository<TimeEntry, Guid> _timeEntries;
    private readonly IRepository<StockMovement, Guid> _stockMovements;
    private readonly IRepository<SitePv, Guid> _pvs;
    private readonly IRepository<Reception, Guid> _receptions;
    private readonly IRepository<Authorization.Users.User, long> _users;
    private readonly IRepository<ConstructionTaskDependency, Guid> _dependencies;
    /// <summary>
    /// Each write method here ends with a single SaveChangesAsync call, so all the changes made in
    /// that method are committed together.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    public ConstructionAppService(
        IRepository<ConstructionPhase, Guid> phases,
        IRepository<ConstructionTask, Guid> tasks,
        IRepository<ConstructionMilestone, Guid> milestones,
        IRepository<Project, Guid> projects,
        IRepository<Listing, Guid> listings,
        IRepository<ConstructionSite, Guid> sites,
        ICarrierRegistry carriers,
        IRepository<Supplier, Guid> suppliers,
        IRepository<SupplierPaymentDue, Guid> supplierDues,
        IRepository<ScheduleApartment, Guid> instalments,
        IRepository<Bloc, Guid> blocs,
        IPartyInteractionAppService interactions,
        IRepository<ConstructionMilestoneOrder, Guid> milestoneOrders,
        IRepository<PurchaseOrder, Guid> orders,
        IRepository<Agenda.Agenda, Guid> agendas,
        IRepository<TimeEntry, Guid> timeEntries,
        IRepository<StockMovement, Guid> stockMovements,
        IRepository<SitePv, Guid> pvs,
        IRepository<Reception, Guid> receptions,
        IRepository<Authorization.Users.User, long> users,
        IRepository<ConstructionTaskDependency, Guid> dependencies,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _phases = phases;
        _tasks = tasks;
        _milestones = milestones;
        _projects = projects;
        _listings = listings;
        _sites = sites;
        _carriers = carriers;
        _suppliers = suppliers;
        _supplierDues = supplierDues;
        _instalments = instalments;
        _blocs = blocs;
        _interactions = interactions;
        _milestoneOrders = milestoneOrders;
        _orders = orders;
        _agendas = agendas;
        _timeEntries = timeEntries;
        _stockMovements = stockMovements;
        _pvs = pvs;
        _receptions = receptions;
        _users = users;
        _dependencies = dependencies;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// True only when both the kind, compared as exact case-sensitive strings, and the id match the
    /// given reference. A null carrier id never equals a concrete id.
    /// </summary>
    private static bool Belongs(string carrierType, Guid? carrierId, CarrierRef site)
        => carrierType == site.Kind && carrierId == site.Id;

    /// <summary>
    /// Creates a standalone site in the current company. Its future records use the carrier kind
    /// "site" with this site's id, which is the pair LinkSiteAsync later searches for.
    /// </summary>
    public async Task<ConstructionSiteDto> OpenSiteAsync(string name, string? notes = null)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new AppException("ConstructionSiteNameRequired");

        // The name is trimmed. Notes that are null or only whitespace are stored as null, not as
        // an empty string.
        var site = new ConstructionSite { Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId, Name = name.Trim(), Notes = string.IsNullOrWhiteSpace(notes) ? null : notes.Trim() };
        await _sites.InsertAsync(site);
        await _unitOfWork.SaveChangesAsync();
        return Map(site);
    }

    /// <summary>
    /// Lists sites that have not been linked yet, newest first. Setting LinkedAt in LinkSiteAsync
    /// is what removes a site from this list.
    /// </summary>
    public async Task<List<ConstructionSiteDto>> GetStandaloneSitesAsync()
        => (await _sites.GetAll().AsNoTracking()
                .Where(site => site.LinkedAt == null)
                .OrderByDescending(site => site.CreationTime)
                .ToListAsync())
            .Select(Map).ToList();

    /// <summary>
    /// Moves every record owned by a standalone site to the target carrier, then marks the site as
    /// linked. Nothing is saved until the final SaveChangesAsync, so the moves and the link mark
    /// are committed together.
    /// </summary>
    public async Task LinkSiteAsync(Guid siteId, CarrierRef target)
    {
        // A site cannot be linked to another site. The target must be a real carrier such as a
        // promotion or a listing.
        if (target.Kind == "site")
            throw new AppException("ConstructionSiteLinkNeedsCarrier");

        var site = await _sites.GetAll().FirstOrDefaultAsync(s => s.Id == siteId)
                   ?? throw new AppException("ConstructionSiteNotFound");
        // A second link is refused, because after the first one no records carry the "site" kind
        // for this id any more.
        if (site.LinkedAt.HasValue)
            throw new AppException("ConstructionSiteAlreadyLinked");

        foreach (var phase in await _phases.GetAll().Where(p => p.CarrierType == "site" && p.CarrierId == siteId).ToListAsync())
        {
            phase.SetCarrier(target);
            await _phases.UpdateAsync(phase);
        }
        foreach (var task in await _tasks.GetAll().Where(t => t.CarrierType == "site" && t.CarrierId == siteId).ToListAsync())
        {
            task.SetCarrier(target);
            await _tasks.UpdateAsync(task);
        }
        foreach (var milestone in await _milestones.GetAll().Where(m => m.CarrierType == "site" && m.CarrierId == siteId).ToListAsync())
        {
            milestone.SetCarrier(target);
            await _milestones.UpdateAsync(milestone);
        }
        // Time entries and stock movements have their carrier fields set directly, while the other
        // record types go through SetCarrier.
        foreach (var entry in await _timeEntries.GetAll().Where(e => e.CarrierType == "site" && e.CarrierId == siteId).ToListAsync())
        {
            entry.CarrierType = target.Kind;
            entry.CarrierId = target.Id;
            await _timeEntries.UpdateAsync(entry);
        }
        foreach (var movement in await _stockMovements.GetAll().Where(m => m.CarrierType == "site" && m.CarrierId == siteId).ToListAsync())
        {
            movement.CarrierType = target.Kind;
            movement.CarrierId = target.Id;
            await _stockMovements.UpdateAsync(movement);
        }
        foreach (var pv in await _pvs.GetAll().Where(p => p.CarrierType == "site" && p.CarrierId == siteId).ToListAsync())
        {
            pv.SetCarrier(target);
            await _pvs.UpdateAsync(pv);
        }
        foreach (var reception in await _receptions.GetAll().Where(r => r.CarrierType == "site" && r.CarrierId == siteId).ToListAsync())
        {
            reception.SetCarrier(target);
            await _receptions.UpdateAsync(reception);
        }

        // This is local time, not UTC.
        site.LinkedAt = DateTime.Now;
        // Only the id field that matches the target kind is filled. A kind that is neither
        // "promotion" nor "listing" leaves both fields null, and the site still counts as linked.
        site.LinkedProjectId = target.Kind == "promotion" ? target.Id : null;
        site.LinkedListingId = target.Kind == "listing" ? target.Id : null;

        await _sites.UpdateAsync(site);
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Retard d'une phase, en jours : elle avait une date de fin prévue et n'est pas finie.
    /// </summary>
    private static int DaysLateOf(ConstructionPhase phase)
    {
        // A phase is not late when it has no planned end or its progress is 100 or more.
        if (phase.PlannedEnd is not { } planned || phase.ProgressPercent >= 100)
            return 0;
        // Only the date parts are compared. For example, a planned end of the 10th checked on the
        // 13th gives 3, and a planned end in the future gives a negative value, which is clamped
        // to 0.
        var days = (DateTime.Today - planned.Date).Days;
        return days > 0 ? days : 0;
    }

    /// <summary>
    /// Dates are cut to midnight before they are stored. A null clears the planned date. The
    /// returned DTO is built from the phase together with its current tasks.
    /// </summary>
    public async Task<ConstructionPhaseDto> SavePhasePlanningAsync(
        Guid phaseId, DateTime? plannedStart, DateTime? plannedEnd, int order)
    {
        var phase = await _phases.GetAll().FirstOrDefaultAsync(p => p.Id == phaseId)
                    ?? throw new AppException("ConstructionPhaseNotFound");

        phase.PlannedStart = plannedStart?.Date;
        phase.PlannedEnd = plannedEnd?.Date;
        phase.Order = order;

        await _phases.UpdateAsync(phase);
        await _unitOfWork.SaveChangesAsync();
        return MapPhase(phase, await _tasks.GetAll().AsNoTracking().Where(t => t.PhaseId == phaseId).ToListAsync());
    }

    private static CarrierRef SiteOf(ConstructionPhase phase)
        => phase.Carrier ?? throw new AppException("ConstructionPhaseHasNoCarrier");

    private static CarrierRef SiteOfMilestone(ConstructionMilestone milestone)
        => milestone.Carrier ?? throw new AppException("ConstructionMilestoneHasNoCarrier");

    /// <summary>
    /// Replaces phase weights for one carrier. Phases missing from the dictionary keep their
    /// current weight, and the combined set must total 100 within a tolerance of 0.01.
    /// </summary>
    public async Task SetPhaseWeightsAsync(CarrierRef site, IReadOnlyDictionary<Guid, decimal> weights)
    {
        var phases = await _phases.GetAll()
            .Where(p => p.CarrierType == site.Kind && p.CarrierId == site.Id)
            .ToListAsync();
        // A carrier with no phases returns quietly, without checking the weights at all.
        if (phases.Count == 0) return;

        // The negative check covers every value passed in, even entries whose id belongs to no
        // phase of this carrier.
        if (weights.Values.Any(w => w < 0))
            throw new AppException("Une pondération ne peut pas être négative.");

        var weightOf = (ConstructionPhase p) => weights.TryGetValue(p.Id, out var w) ? w : p.Weight;
        // The sum counts only this carrier's phases. For example, with current weights 30, 30 and
        // 40, passing {first: 50} gives 50 + 30 + 40 = 120, which is rejected. Passing {first: 20,
        // third: 50} gives 100, which is accepted.
        var total = phases.Sum(weightOf);
        if (Math.Abs(total - 100m) > 0.01m)
            throw new AppException($"La somme des pondérations doit faire 100 % ; elle fait {total:N2} %.");

        // The phases were loaded without AsNoTracking, so the weights set here are written by the
        // SaveChangesAsync below.
        foreach (var phase in phases)
            if (weights.TryGetValue(phase.Id, out var weight)) phase.Weight = weight;
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Avancement de tous les chantiers de l'entreprise, calculé en quelques requêtes
    /// groupées pour la vue d'ensemble.
    /// </summary>
    public async Task<List<ConstructionProgressDto>> GetAllProgressAsync()
    {
        // Les phases avant les tâches : un chantier existe par ses phases — ajouter un
        // simple lot de tâches à l'agenda ne doit pas le faire apparaître sur l'adressage.
        var phases = await _phases.GetAll().AsNoTracking().ToListAsync();
        // With no phases at all, there are no carriers to report, even if tasks or milestones
        // exist.
        if (phases.Count == 0) return [];

        var phaseIds = phases.Select(p => p.Id).ToList();
        var phaseTasks = await _tasks.GetAll().AsNoTracking()
            .Where(t => phaseIds.Contains(t.PhaseId))
            .ToListAsync();
        // A carrier's next milestone is its earliest one not yet reached, as GetProgressAsync reads it.
        var milestones = await _milestones.GetAll().AsNoTracking()
            .Where(m => m.ReachedDate == null)
            .OrderBy(m => m.PlannedDate)
            .ToListAsync();

        var progress = new List<ConstructionProgressDto>();
        // Phases without a carrier id are skipped. Each remaining carrier gets one row, computed
        // from its phases and the tasks of those phases.
        foreach (var group in phases.Where(p => p.CarrierId.HasValue)
            .GroupBy(p => new CarrierRef(p.CarrierType, p.CarrierId!.Value)))
        {
            var own = phaseTasks.Where(t => group.Any(p => p.Id == t.PhaseId)).ToList();
            var dto = Compute(group.Key, group.ToList(), own);
            // The milestones are already sorted by planned date, so the first match is the
            // earliest unreached milestone of this carrier.
            var next = milestones.FirstOrDefault(m => m.CarrierType == group.Key.Kind && m.CarrierId == group.Key.Id);
            dto.NextMilestoneName = next?.Name;
            dto.NextMilestoneDate = next?.PlannedDate;
            progress.Add(dto);
        }
        // Names are resolved one carrier at a time, after all rows are built.
        foreach (var dto in progress) dto.SiteName = await _carriers.NameAsync(dto.Carrier!.Value);
        return progress;
    }

    /// <inheritdoc />
    public async Task<List<ConstructionMilestoneDto>> GetOverdueMilestonesAsync()
    {
        // A milestone is overdue only when it is unreached and its planned date is strictly before
        // today. A milestone due today is not listed.
        var today = DateTime.Today;
        var milestones = await _milestones.GetAll()
            .AsNoTracking()
            .Where(m => m.ReachedDate == null && m.PlannedDate < today)
            .OrderBy(m => m.PlannedDate)
            .ToListAsync();
        if (milestones.Count == 0) return [];

        var phaseIds = milestones.Select(m => m.PhaseId).Distinct().ToList();
        var names = await _phases.GetAll()
            .AsNoTracking()
            .Where(p => phaseIds.Contains(p.Id))
            .ToDictionaryAsync(p => p.Id, p => p.Name);

        // If a milestone's phase is not found, its phase name falls back to an empty string.
        return milestones.Select(m => new ConstructionMilestoneDto
        {
            Id = m.Id,
            Carrier = m.Carrier,
            PhaseId = m.PhaseId,
            PhaseName = names.GetValueOrDefault(m.PhaseId, string.Empty),
            Name = m.Name,
            PlannedDate = m.PlannedDate,
            ReachedDate = m.ReachedDate,
        }).ToList();
    }

    /// <summary>
    /// Creates a milestone when id is Guid.Empty or does not match any milestone. In that case a
    /// fresh id is generated, not the one passed in. An existing milestone keeps its original
    /// phase, and only its name and planned date change.
    /// </summary>
    public async Task<ConstructionMilestoneDto> SaveMilestoneAsync(Guid id, Guid phaseId, string name, DateTime plannedDate)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new AppException("Un jalon porte un nom.");

        // The phase is read only to copy its carrier onto a new milestone.
        var phase = await _phases.GetAll().AsNoTracking().FirstOrDefaultAsync(p => p.Id == phaseId)
                    ?? throw new AppException("Phase introuvable.");

        var milestone = id == Guid.Empty ? null : await _milestones.GetAll().FirstOrDefaultAsync(m => m.Id == id);
        // Once a milestone is reached, it cannot be edited. UndoMilestoneAsync has to clear the
        // reached date first.
        if (milestone != null && milestone.ReachedDate.HasValue)
            throw new AppException("Un jalon atteint ne se modifie plus.");

        if (milestone == null)
        {
            milestone = new ConstructionMilestone { Id = Guid.NewGuid(), PhaseId = phaseId };
            milestone.SetCarrier(phase.Carrier);
            await _milestones.InsertAsync(milestone);
        }
        milestone.Name = name.Trim();
        milestone.PlannedDate = plannedDate.Date;
        await _unitOfWork.SaveChangesAsync();

        // The result is read back through the carrier's milestone list. First throws if the
        // milestone is not in that list.
        return (await GetMilestonesAsync(SiteOfMilestone(milestone))).First(m => m.Id == milestone.Id);
    }

    public async Task<ConstructionMilestoneDto> ReachMilestoneAsync(Guid id, DateTime reachedDate)
    {
        var milestone = await _milestones.GetAll().FirstOrDefaultAsync(m => m.Id == id)
                        ?? throw new AppException("Jalon introuvable.");
        if (milestone.ReachedDate.HasValue)
            throw new AppException("Ce jalon est déjà atteint.");
        // Today's date is accepted as a reached date. Any later date is rejected.
        if (reachedDate.Date > DateTime.Today)
            throw new AppException("Un jalon ne s'atteint pas dans le futur.");

        milestone.ReachedDate = reachedDate.Date;

        // Les appels de fonds de maquette liés à ce jalon reçoivent leur échéance réelle.
        var linked = await _instalments.GetAll().Where(i => i.MilestoneId == id).ToListAsync();
        foreach (var instalment in linked)
        {
            // Each linked instalment becomes due a set number of days after the reached date. For
            // example, a milestone reached on 2 March with a 30-day term gives a due date of 1
            // April.
            instalment.PendingPaymentDate = reachedDate.Date.AddDays(instalment.PaymentTermDays);
        }
        // The reached date and the due dates are saved before the announcements run. If an
        // announcement fails afterwards, the milestone stays reached.
        await _unitOfWork.SaveChangesAsync();

        // The CRM notes use the due dates that were just computed, so this call must stay after
        // the loop above.
        await AnnounceAsync(milestone, reachedDate.Date, linked);
        await AnnounceToBuyersAsync(milestone, reachedDate.Date);

        return (await GetMilestonesAsync(SiteOfMilestone(milestone))).First(m => m.Id == id);
    }

    public async Task<ConstructionMilestoneDto> UndoMilestoneAsync(Guid id)
    {
        var milestone = await _milestones.GetAll().FirstOrDefaultAsync(m => m.Id == id)
                        ?? throw new AppException("Jalon introuvable.");
        if (milestone.ReachedDate == null)
            throw new AppException("Ce jalon n'est pas atteint.");

        // Garde-fous : un jalon dont un appel de fonds est déjà facturé ou dont une relance
        // automatique a déjà été émise ne peut pas être défait — ce serait ouvrir un avoir ou
        // effacer une piste de suivi.
        var linked = await _instalments.GetAll().Where(i => i.MilestoneId == id).ToListAsync();
        // The instalments are loaded before anything changes, so every refusal below leaves the
        // milestone and its instalments untouched.
        if (linked.Any(i => i.PendingInvoiceId != null))
            throw new AppException("Un appel de fonds lié à ce jalon est déjà facturé — impossible de défaire la mise en chantier.");
        // A reminder only blocks the undo when both its date and its role are recorded.
        if (linked.Any(i => i.LastInvoiceReminderOn != null && i.LastInvoiceReminderRole != null))
            throw new AppException("Une relance automatique a déjà été envoyée sur l'un des appels de fonds liés à ce jalon — impossible de défaire la mise en chantier.");
        if (milestone.ExitOrderId.HasValue)
            throw new AppException("Le chiffrage final a été facturé — il faut d'abord l'extourner avant de défaire la mise en chantier.");

        // Undoing reverses ReachMilestoneAsync: the reached date is cleared and each linked
        // instalment loses its due date.
        milestone.ReachedDate = null;
        foreach (var instalment in linked)
            instalment.PendingPaymentDate = null;
        await _unitOfWork.SaveChangesAsync();

        return (await GetMilestonesAsync(SiteOfMilestone(milestone))).First(m => m.Id == id);
    }

    /// <summary>
    /// Trace le jalon atteint dans le CRM, sur le compte du client. Best-effort : un échec
    /// de traçage ne doit pas défaire la mise en chantier.
    /// </summary>
    private async Task AnnounceAsync(ConstructionMilestone milestone, DateTime reached, List<ScheduleApartment> linked)
    {
        // One note is written per linked instalment that has a client. Instalments without a
        // client produce no note.
        foreach (var instalment in linked.Where(i => i.ClientId.HasValue))
        {
            // The try sits inside the loop, so a failure for one client does not stop the notes
            // for the others.
            try
            {
                // The note's follow-up date is the instalment's new due date, so the CRM reminder
                // to collect the payment falls on that date.
                await _interactions.LogAsync(new CreatePartyInteractionDto
                {
                    Party = PartyRef.Client(instalment.ClientId!.Value),
                    Type = InteractionType.Note,
                    Subject = $"Appel de fonds — {milestone.Name}",
                    Notes = $"Jalon « {milestone.Name} » atteint le {reached:dd/MM/yyyy}. " +
                            $"Échéance de {instalment.Percentage:0.##}\u202F% exigible le {instalment.PendingPaymentDate:dd/MM/yyyy} " +
                            $"(délai de {instalment.PaymentTermDays} jours).",
                    OccurredAt = DateTime.Now,
                    FollowUpDate = instalment.PendingPaymentDate,
                    FollowUpNote = "Encaisser l'appel de fonds",
                    IsSystemGenerated = true,
                });
            }
            catch (Exception)
            {
                // Best-effort : le jalon reste atteint même si la trace échoue.
            }
        }
    }
}
