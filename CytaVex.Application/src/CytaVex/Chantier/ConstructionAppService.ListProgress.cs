/*
 * Builds one progress row per site carrier for a dashboard. Phases and unlinked site ids are
 * loaded; phases on "site" carriers are grouped by CarrierRef, and unlinked sites are added with
 * empty lists. Each key then gets a resolved name, its earliest unreached milestone and its count
 * of Open or InProgress tasks. Its percent comes from
 * ConstructionChantierAppService.DisplayPercentOverride. Rows with most open tasks come first,
 * then lowest percent.
 */
using Microsoft.EntityFrameworkCore;
using CytaVex.Carriers;
using CytaVex;

namespace CytaVex.Chantier;

public partial class ConstructionAppService : AppServiceBase, IConstructionAppService
{
    // ── Avancement par chantier ─────────────────────────────────────────
    public async Task<List<ConstructionProgressDto>> ListProgressAsync()
    {
        // All phases are loaded into memory, so the grouping below runs client-side.
        var phases     = await _phases.GetAll().AsNoTracking().ToListAsync();
        var siteIdsWithoutPhases = await _sites.GetAll().AsNoTracking()
            .Where(site => site.LinkedAt == null)
            .Select(site => site.Id)
            .ToListAsync();

        // With no phases and no unlinked sites there is nothing to report, so the later queries
        // are skipped.
        if (phases.Count == 0 && siteIdsWithoutPhases.Count == 0)
        {
            return new List<ConstructionProgressDto>();
        }

        // Phases of other carrier types, or with a null CarrierId, are dropped here and never
        // produce a row.
        var byCarrier = phases
            .Where(p => p.CarrierType == "site" && p.CarrierId.HasValue)
            .GroupBy(p => new CarrierRef(p.CarrierType, p.CarrierId!.Value))
            .ToDictionary(g => g.Key, p => p.ToList());

        // Sites whose LinkedAt is null still get a row, even with zero phases.
        foreach (var siteId in siteIdsWithoutPhases)
        {
            var key = new CarrierRef("site", siteId);
            // The guard keeps an existing phase list from being replaced by an empty one.
            if (!byCarrier.ContainsKey(key))
            {
                byCarrier[key] = new List<ConstructionPhase>();
            }
        }

        var carrierKeys = byCarrier.Keys.ToList();
        // Names for every key are fetched in one call rather than once per carrier.
        var resolvedNames = await _carriers.NamesAsync(carrierKeys);

        // Prochaines étapes non atteintes (1 par carrier)
        var nextMilestones = await _milestones.GetAll().AsNoTracking()
            .Where(m => m.ReachedDate == null)
            .OrderBy(m => m.PlannedDate)
            .Select(m => new
            {
                m.CarrierType,
                m.CarrierId,
                m.Name,
                m.PlannedDate
            })
            .ToListAsync();

        // Tâches ouvertes (OPEN / IN_PROGRESS)
        var openTasks = await _tasks.GetAll().AsNoTracking()
            .Where(t => t.Status == ConstructionTaskStatus.Open || t.Status == ConstructionTaskStatus.InProgress)
            .GroupBy(t => new { t.CarrierType, t.CarrierId })
            .Select(g => new
            {
                g.Key.CarrierType,
                g.Key.CarrierId,
                Count = g.Count()
            })
            .ToListAsync();

        // Milestones and task counts are matched per key in memory. A carrier without a milestone
        // gets null name and date, and one without open tasks gets 0. Because OrderBy is stable,
        // name and date come from the same milestone.
        return byCarrier
            .Select(kv => new ConstructionProgressDto
            {
                CarrierType = kv.Key.CarrierType,
                CarrierId = kv.Key.CarrierId,
                // null = "Toutes". Le client reçoit toujours une string.
                CarrierName = resolvedNames.TryGetValue(kv.Key, out var name) ? name ?? "Toutes" : "Toutes",
                NextMilestone = nextMilestones
                    .Where(m => m.CarrierType == kv.Key.CarrierType && m.CarrierId == kv.Key.CarrierId)
                    .OrderBy(m => m.PlannedDate)
                    .Select(m => m.Name)
                    .FirstOrDefault(),
                NextMilestoneDateUtc = nextMilestones
                    .Where(m => m.CarrierType == kv.Key.CarrierType && m.CarrierId == kv.Key.CarrierId)
                    .OrderBy(m => m.PlannedDate)
                    .Select(m => (DateTime?)m.PlannedDate)
                    .FirstOrDefault(),
                OpenTasksCount = openTasks
                    .FirstOrDefault(t => t.CarrierType == kv.Key.CarrierType && t.CarrierId == kv.Key.CarrierId)?.Count
                    ?? 0,
                ProgressPercent = CytaVex.Chantier.ConstructionChantierAppService.DisplayPercentOverride.Value.TryGetValue(kv.Key, out var dp) ? (int)dp : 0
            })
            .OrderByDescending(dto => dto.OpenTasksCount)
            .ThenBy(dto => dto.ProgressPercent)
            .ToList();
    }
}
