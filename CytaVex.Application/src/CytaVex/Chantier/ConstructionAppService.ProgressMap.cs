/*
 * Builds read-only construction progress views from the database context.
 * GetConstructionProgressAsync loads active phases, groups them by carrier (type plus id), then
 * matches each group in memory with that carrier's earliest upcoming open milestone, its label and
 * its open task count to produce one summary per carrier. GetConstructionPhasesAsync lists one
 * carrier's active phases, each paired with the earliest open milestone attached to that phase.
 * The queries here use AsNoTracking, so the loaded rows are not tracked for saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Chantier;

public partial class ConstructionAppService : CytaVex.AppServiceBase, IConstructionAppService
{
    // ── Pilotage Chantier (carte) ───────────────────────────────────
    public async Task<List<ConstructionProgressDto>> GetConstructionProgressAsync()
    {
        var phases = await dbContext.ConstructionPhases.AsNoTracking()
            .Where(p => p.IsActive).ToListAsync();

        // The result is built from these groups, so only carriers with at least one active phase
        // get a summary.
        var phasesByCarrier = phases
            .GroupBy(p => new CytaVex.Carriers.CarrierRef(p.CarrierType, p.CarrierId))
            .ToDictionary(g => g.Key, g => g.ToList());

        // Prochain jalon
        var nextMilestones = await dbContext.ConstructionMilestones.AsNoTracking()
            .Where(m => m.IsActive && m.Status != "completed" && m.Status != "skipped"
                        && m.PlannedDate >= DateTime.UtcNow)
            .OrderBy(m => m.PlannedDate)
            .Select(m => new { m.CarrierType, m.CarrierId, m.Name, m.PlannedDate })
            .ToListAsync();

        // Libellé chantier (site) vs. projet (opération)
        var byCarrierLabels = await GetLabelsAsync(phasesByCarrier.Keys);

        // Tâches ouvertes par porteur
        var openTasks = await dbContext.ConstructionTasks.AsNoTracking()
            .Where(t => t.IsActive && t.Status != "done" && t.Status != "cancelled")
            .GroupBy(t => new { t.CarrierType, t.CarrierId })
            .Select(g => new { g.Key.CarrierType, g.Key.CarrierId, Count = g.Count() })
            .ToListAsync();

        return phasesByCarrier.Select(entry =>
        {
            var carrier = entry.Key;
            var g = entry.Value;
            // Avancement — « Défaut conservateur » :
            //  - poids renseigné   → moyenne PONDÉRÉE ( Σ valeur×poids / Σ poids )
            //  - aucun poids       → moyenne SIMPLE (non pondérée, non cassée)
            var sumW = g.Sum(p => p.Weight);
            // nextMilestones is sorted by PlannedDate, so the first match is the carrier's
            // earliest open milestone dated now or later. If there is none, the name and date stay
            // null.
            var nf = nextMilestones.FirstOrDefault(m => m.CarrierType == carrier.Kind && m.CarrierId == carrier.Id);
            // A carrier with no label gets an empty SiteName and, for promotion carriers, an empty
            // ProjectName.
            var lbl = byCarrierLabels.GetValueOrDefault(carrier, string.Empty);
            // Example: phases at 50% with weight 2 and 100% with weight 1 give (100 + 100) / 3 =
            // 66.7. If both weights are 0, the plain average of 75 is used. A carrier with no
            // open-task group counts 0 tasks.
            return new ConstructionProgressDto
            {
                Carrier = carrier,
                SiteName = lbl,
                ProjectName = carrier.Kind == "promotion" ? lbl : string.Empty,
                PhaseCount = g.Count,
                LatePhaseCount = g.Count(p => DaysLateOf(p) > 0),
                ProgressPercent = g.Count == 0 ? 0
                    : sumW > 0 ? Math.Round(g.Sum(p => p.ProgressPercent * p.Weight) / sumW, 1)
                    : Math.Round(g.Average(p => p.ProgressPercent), 1),
                NextMilestoneName = nf?.Name,
                NextMilestoneDate = nf?.PlannedDate,
                OpenTaskCount = openTasks.FirstOrDefault(t => t.CarrierType == carrier.Kind && t.CarrierId == carrier.Id)?.Count ?? 0,
            };
        }).ToList();
    }

    // ── Phases ───────────────────────────────────────────────────────
    public async Task<List<ConstructionPhaseDto>> GetConstructionPhasesAsync(string carrierType, Guid carrierId)
    {
        CytaVex.Carriers.CarrierRef.Validate(carrierType, carrierId);

        // DaysLate is read as stored here, while the map derives lateness through DaysLateOf.
        var phases = await dbContext.ConstructionPhases.AsNoTracking()
            .Where(p => p.IsActive && p.CarrierType == carrierType && p.CarrierId == carrierId)
            .Select(p => new
            {
                p.Id, p.Name, p.PlannedStart, p.PlannedEnd, p.ActualEnd,
                p.DaysLate, p.ProgressPercent, p.Status,
            })
            .ToListAsync();

        // Prochain jalon par phase (non 'completed'/'skipped'/null) -> nom et date
        var milestones = await dbContext.ConstructionMilestones.AsNoTracking()
            .Where(m => m.IsActive && m.PhaseId != null
                        && m.Status != "completed" && m.Status != "skipped")
            .OrderBy(m => m.PlannedDate)
            .Select(m => new { m.PhaseId, m.Name, m.PlannedDate })
            .ToListAsync();

        // The query already drops milestones without a PhaseId, so reading PhaseId.Value here
        // holds. Only the earliest open milestone is kept for each phase.
        var milestoneByPhase = milestones
            .GroupBy(m => m.PhaseId!.Value)
            .ToDictionary(g => g.Key, g => g.First());

        // Milestones are loaded for every phase, not just this carrier's, and are matched here by
        // phase id. There is no date filter, so an open milestone past its PlannedDate can still
        // be the one shown.
        return phases.Select(p =>
        {
            // If a phase has no open milestone, ms is null and both milestone fields come out
            // null.
            milestoneByPhase.TryGetValue(p.Id, out var ms);
            return new ConstructionPhaseDto
            {
                Id = p.Id,
                Name = p.Name,
                PlannedStart = p.PlannedStart,
                PlannedEnd = p.PlannedEnd,
                ActualEnd = p.ActualEnd,
                DaysLate = p.DaysLate,
                ProgressPercent = p.ProgressPercent,
                Status = p.Status,
                NextMilestoneName = ms?.Name,
                NextMilestoneDate = ms?.PlannedDate,
            };
        }).ToList();
    }
}
