/*
 * Reads a construction site's schedule for the site screen: its phases with their tasks,
 * sub-projects, responsible user and milestones, the site's weighted progress, and the site's own
 * milestone list. Each reader loads the site's rows untracked, collects their ids, and then
 * fetches each related set in a single query, joining in memory so the number of queries does not
 * grow with the number of phases. Milestones get their actual figures from Exit and a Templated
 * flag from the site's library of milestone orders. A second phase reader returns only a task
 * count per phase, counted in the database.
 */
using CytaVex.AccessPeriods;
using CytaVex.Carriers;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Documents;
using CytaVex.Domain;
using CytaVex.Invoicing;
using CytaVex.Listings;
using CytaVex.Notifications;
using CytaVex.Projects;
using CytaVex.Purchases;
using CytaVex.Sales;
using CytaVex.Suppliers;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Chantier;

public partial class ConstructionAppService
{
    /// <summary>
    /// Builds each phase of the site with its nested tasks, milestones and sub-projects. Listings,
    /// users, tasks, milestones, exit orders and the library are each read once for all phases,
    /// never once per phase.
    /// </summary>
    public async Task<List<ConstructionPhaseDto>> GetPhasesAsync(CarrierRef site)
    {
        var phases = await _phases.GetAll()
            .AsNoTracking()
            .Where(p => p.CarrierType == site.Kind && p.CarrierId == site.Id)
            .ToListAsync();

        // With no phase there is nothing to join, so the method returns here and skips every batch
        // read below.
        if (phases.Count == 0)
            return [];

        // Les sous-projets et le collaborateur de chaque phase, lus en lots.
        var phaseIds = phases.Select(p => p.Id).ToList();
        var listings = await _listings.GetAll()
            .AsNoTracking()
            .Where(l => phaseIds.Contains(l.ParentSiteId!.Value))
            .ToListAsync();
        // Sub-projects hang under a phase through ParentSiteId; grouping them once lets each phase
        // take its own list, or an empty one through GetValueOrDefault.
        var listingsByPhase = listings.GroupBy(l => l.ParentSiteId!.Value).ToDictionary(g => g.Key, g => g.ToList());
        var users = await LoadUsersAsync(phases.Select(p => p.ResponsibleUserId).ToList());

        // Tasks and milestones are carried by the phase itself (carrier type ConstructionPhase),
        // so the phase ids double as their carrier ids.
        var taskIds = phases.Select(p => p.Id).ToList();
        var tasks = await _tasks.GetAll()
            .AsNoTracking()
            .Where(task => task.CarrierType == CarrierTypes.ConstructionPhase && taskIds.Contains(task.CarrierId!.Value))
            .ToListAsync();
        // Les jalons de chaque phase et, pour ceux qui sont atteints, le chiffrage final de
        // sortie — son montant et sa date réelle d'achat. Les deux ensemble, en deux lots.
        var milestones = await _milestones.GetAll()
            .AsNoTracking()
            .Where(m => m.CarrierType == CarrierTypes.ConstructionPhase && taskIds.Contains(m.CarrierId!.Value))
            .ToListAsync();
        // Only milestones linked to an exit order contribute an id; the loaded orders are then
        // handed to Exit for each milestone.
        var exitOrderIds = milestones.Where(m => m.ExitOrderId.HasValue).Select(m => m.ExitOrderId!.Value).ToList();
        var exitOrders = await _orders.GetAll()
            .AsNoTracking()
            .Where(o => exitOrderIds.Contains(o.Id))
            .ToListAsync();
        // La bibliothèque des jalons déjà posés : sans elle, un jalon saisi à la main serait
        // décompté comme un 2e exemplaire d'un jalon de la maquette.
        var library = await _milestoneOrders.GetAll()
            .AsNoTracking()
            .Where(m => m.CarrierType == CarrierTypes.ConstructionSite && m.CarrierId == site.Id)
            .OrderBy(m => m.Order)
            .ThenBy(m => m.Name)
            .ToListAsync();

        // Tasks and milestones are filtered per phase from the full lists in memory. Templated is
        // true in three cases: the milestone came from a template; another library row with a
        // different id has the same name, ignoring case (a blank name never matches); or a library
        // row shares its exit order. For example, a hand-made "Gros œuvre" next to a library row
        // "gros œuvre" counts as templated. Phases sort by Order, then by planned start, else real
        // start; a phase with neither date goes last within its Order through DateTime.MaxValue.
        return phases.Select(phase => new ConstructionPhaseDto
            {
                Id = phase.Id,
                Carrier = phase.Carrier ?? site,
                Name = phase.Name,
                Order = phase.Order,
                Weight = phase.Weight,
                ProgressPercent = phase.ProgressPercent,
                DaysLate = DaysLateOf(phase),
                PlannedStart = phase.PlannedStart,
                PlannedEnd = phase.PlannedEnd,
                RealStart = phase.RealStart,
                RealEnd = phase.RealEnd,
                ResponsibleUserId = phase.ResponsibleUserId,
                ResponsibleUserName = phase.ResponsibleUserId is { } uid && users.TryGetValue(uid, out var u) ? u.FullName : null,
                Notes = phase.Notes,
                PlanCompleted = ResourceCompletion.Evaluate(PlanLines(phase), PlanNeedsOf(phase),
                    ResourceCompletion.SkippedPhaseNeeds(phase.ProgressPercent)),
                Subprojects = listingsByPhase.GetValueOrDefault(phase.Id, []).Select(SubprojectOf).ToList(),
                Tasks = tasks.Where(task => task.CarrierId == phase.Id).OrderBy(task => task.Order).Select(task => new ConstructionTaskDto
                {
                    Id = task.Id,
                    Carrier = task.Carrier,
                    Name = task.Name,
                    TaskType = task.TaskType,
                    Order = task.Order,
                    Weight = task.Weight,
                    ProgressPercent = task.ProgressPercent,
                    PlannedStart = task.PlannedStart,
                    PlannedEnd = task.PlannedEnd,
                    RealStart = task.RealStart,
                    RealEnd = task.RealEnd,
                    Notes = task.Notes,
                }).ToList(),
                Milestones = milestones
                    .Where(m => m.CarrierId == phase.Id)
                    .OrderBy(m => m.Order).ThenBy(m => m.PlannedDate)
                    .Select(m => new ConstructionMilestoneDto
                    {
                        Id = m.Id,
                        Carrier = m.Carrier,
                        PhaseId = phase.Id,
                        PhaseName = phase.Name,
                        Name = m.Name,
                        NameHtml = m.NameHtml,
                        PlannedDate = m.PlannedDate,
                        ReachedDate = m.ReachedDate,
                        Order = m.Order,
                        PoolPercentage = m.PercentOfPool,
                        PoolAmount = m.AmountOfPool,
                        Actuals = Exit(m, exitOrders),
                        Templated = m.TemplateMilestoneId.HasValue
                            || (!string.IsNullOrWhiteSpace(m.Name)
                                && library.Any(l => l.Id != m.Id
                                    && l.Name.Equals(m.Name, StringComparison.OrdinalIgnoreCase)))
                            || (m.ExitOrderId.HasValue && library.Any(l => l.ExitOrderId == m.ExitOrderId)),
                    })
                    .ToList(),
            })
            .OrderBy(p => p.Order)
            .ThenBy(p => p.PlannedStart ?? p.RealStart ?? DateTime.MaxValue)
            .ToList();
    }

    /// <summary>
    /// Avancement du chantier : moyenne des phases pondérée par leur poids. Une phase sans
    /// tâche avance directement à son <c>ProgressPercent</c>.
    /// </summary>
    public async Task<ConstructionProgressDto> GetProgressAsync(CarrierRef site)
    {
        // Phases and their tasks are handed raw to Compute. Unlike GetPhasesAsync there is no
        // early return, so a site without phases reaches Compute with two empty lists.
        var phases = await _phases.GetAll().AsNoTracking().Where(p => p.CarrierType == site.Kind && p.CarrierId == site.Id).ToListAsync();
        var phaseIds = phases.Select(p => p.Id).ToList();
        var phaseTasks = await _tasks.GetAll().AsNoTracking()
            .Where(t => t.CarrierType == CarrierTypes.ConstructionPhase && phaseIds.Contains(t.CarrierId!.Value))
            .ToListAsync();
        return Compute(site, phases, phaseTasks);
    }

    /// <summary>
    /// Lists the milestones carried directly by the site's carrier, not those under its phases,
    /// ordered by Order and then by planned date. Actuals and Templated come from the same Exit
    /// call and library lookup as in GetPhasesAsync.
    /// </summary>
    public async Task<List<ConstructionMilestoneDto>> GetMilestonesAsync(CarrierRef site)
    {
        var milestones = await _milestones.GetAll()
            .AsNoTracking()
            .Where(m => m.CarrierType == site.Kind && m.CarrierId == site.Id)
            .OrderBy(m => m.Order).ThenBy(m => m.PlannedDate)
            .ToListAsync();

        // Le nom de chaque phase, lu en une requête pour tous les jalons à la fois.
        var phaseIds = milestones.Select(m => m.PhaseId).Distinct().ToList();
        // The phase ids are read into a dictionary of names. A milestone whose phase id matches no
        // phase shows an empty phase name instead of failing.
        var phases = await _phases.GetAll().AsNoTracking().Where(p => phaseIds.Contains(p.Id))
            .ToDictionaryAsync(p => p.Id, p => p.Name);

        // Le chiffrage final de sortie de chaque jalon atteint, lu en une requête pour
        // tous les jalons de l'écran.
        var exitOrderIds = milestones.Where(m => m.ExitOrderId.HasValue).Select(m => m.ExitOrderId!.Value).ToList();
        // As in GetPhasesAsync, the exit orders of all milestones on the screen are read in one
        // query and matched per milestone by Exit.
        var exitOrders = await _orders.GetAll().AsNoTracking()
            .Where(o => exitOrderIds.Contains(o.Id))
            .ToListAsync();

        // La bibliothèque des noms de jalon déjà posés en chantier : un jalon posé à la
        // main est proposé à la synchronisation s'il reprend un nom de cette bibliothèque.
        var library = await _milestoneOrders.GetAll().AsNoTracking()
            .Where(m => m.CarrierType == CarrierTypes.ConstructionSite && m.CarrierId == site.Id)
            .OrderBy(m => m.Order).ThenBy(m => m.Name)
            .ToListAsync();

        return milestones.Select(m => new ConstructionMilestoneDto
            {
                Id = m.Id,
                Carrier = m.Carrier,
                PhaseId = m.PhaseId,
                PhaseName = phases.GetValueOrDefault(m.PhaseId, string.Empty),
                Name = m.Name,
                NameHtml = m.NameHtml,
                PlannedDate = m.PlannedDate,
                ReachedDate = m.ReachedDate,
                Order = m.Order,
                PoolPercentage = m.PercentOfPool,
                PoolAmount = m.AmountOfPool,
                Actuals = Exit(m, exitOrders),
                Templated = m.TemplateMilestoneId.HasValue
                            || library.Any(l => l.Id != m.Id
                                && l.Name.Equals(m.Name, StringComparison.OrdinalIgnoreCase))
                            || (m.ExitOrderId.HasValue && library.Any(l => l.ExitOrderId == m.ExitOrderId)),
            })
            .ToList();
    }

    // From ConstructionAppService.Milestones.cs, written against the task-count DTO of another version:

    public async Task<List<ConstructionPhaseDto>> GetPhasesAsync(CarrierRef site)
    {
        // Lighter phase reader. Phases are mapped as they are, and only a task count is added to
        // each.
        var phases = await _phases.GetAll().AsNoTracking()
            .Where(p => p.CarrierType == site.Kind && p.CarrierId == site.Id)
            .ToListAsync();

        // Counting happens in the database over tasks carried by the site itself, grouped by their
        // PhaseId. Each group yields one row, so the ToDictionary below never meets a duplicate
        // key.
        var taskCounts = await _phaseTasks.GetAll().AsNoTracking()
            .Where(t => t.CarrierType == site.Kind && t.CarrierId == site.Id)
            .GroupBy(t => t.PhaseId)
            .Select(g => new { PhaseId = g.Key, Count = g.Count() })
            .ToListAsync();

        var countByPhaseId = taskCounts.ToDictionary(x => x.PhaseId, x => x.Count);

        var dtos = phases.MapTo<List<ConstructionPhaseDto>>();
        // A phase with no group of tasks gets GetValueOrDefault's 0.
        dtos.ForEach(dto => dto.TaskCount = countByPhaseId.GetValueOrDefault(dto.Id));
        return dtos;
    }

}
