using CytaVex.Carriers;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Chantier;

/// <summary>
/// Suivi de chantier : phases, jalons et tâches décrivent l'avancement d'un
/// chantier, repéré par un <see cref="CarrierRef"/>.
/// </summary>
public partial class ConstructionAppService : AppServiceBase, IConstructionAppService
{
    #region lecture

    public async Task<ConstructionProgressDto> GetProgressAsync(CarrierRef site)
    {
        var phases = await _phases.GetAll().AsNoTracking()
            .Where(p => p.CarrierType == site.Kind && p.CarrierId == site.Id)
            .ToListAsync();

        // Only milestones not yet reached count; the earliest planned one is the next, and null
        // when all are reached.
        var milestones = await _milestones.GetAll().AsNoTracking()
            .Where(m => m.CarrierType == site.Kind && m.CarrierId == site.Id
                && m.ReachedDate == null)
            .OrderBy(m => m.PlannedDate)
            .Select(m => new { m.Name, m.PlannedDate })
            .FirstOrDefaultAsync();

        // Only Pending and InProgress tasks are open; every other status is left out.
        var openTaskCount = await _tasks.GetAll().AsNoTracking()
            .Where(t => t.CarrierType == site.Kind && t.CarrierId == site.Id
                && (t.Status == ConstructionTaskStatus.Pending
                    || t.Status == ConstructionTaskStatus.InProgress))
            .CountAsync();

        var dto = new ConstructionProgressDto
        {
            Carrier = site,
            SiteName = await _carriers.NameAsync(site),
            PhaseCount = phases.Count,
            LatePhaseCount = phases.Count(p => DaysLateOf(p) > 0),
            OpenTaskCount = openTaskCount,
            NextMilestoneName = milestones?.Name,
            NextMilestoneDate = milestones?.PlannedDate,
        };

        // With no phases, ProgressPercent stays at its default and Average is never called, which
        // would throw on an empty list.
        if (phases.Count == 0)
        {
            return dto;
        }

        // Example: weights 3 and 1 at 100 % and 0 % give 300 / 4 = 75.0.
        var totalWeight = phases.Sum(p => p.Weight);

        // Moyenne pondérée par le poids de chaque phase ; repli sur la
        // moyenne simple si aucun poids n'est renseigné (total à zéro).
        dto.ProgressPercent = totalWeight > 0
            ? Math.Round(phases.Sum(p => p.ProgressPercent * p.Weight) / totalWeight, 1)
            : Math.Round(phases.Average(p => p.ProgressPercent), 1);

        return dto;
    }

    #endregion

    #region phases

    public async Task<ConstructionPhaseDto> UpdatePhaseAsync(
        Guid phaseId,
        int order,
        DateTime? plannedStart,
        DateTime? plannedEnd)
    {
        var phase = await _phases.GetAll().FirstOrDefaultAsync(p => p.Id == phaseId)
            ?? throw new AppException("Phase introuvable.");

        // Dates are compared by calendar day, so an end later the same day as the start is
        // accepted; the check only runs when both dates are given.
        if (plannedStart is { } start && plannedEnd is { } end && end.Date < start.Date)
        {
            throw new AppException("La fin prévue ne peut pas précéder le début prévu.");
        }

        // L'ordre des phases est figé dès qu'un avancement existe sur le
        // chantier : l'historique y est lié et ne se relit pas si l'ordre
        // change. Avant ça, n'importe quel ordre est libre.
        if (phase.Order != order)
        {
            // Any phase of the same site with progress above zero blocks the reorder, not only
            // this one; the check is skipped when the order is unchanged, so date edits stay
            // allowed after work starts.
            var phasesStarted = await _phases.GetAll().AsNoTracking()
                .Where(p => p.CarrierType == phase.CarrierType
                    && p.CarrierId == phase.CarrierId
                    && p.ProgressPercent > 0)
                .AnyAsync();

            if (phasesStarted)
            {
                throw new AppException("L'ordre des phases est figé : le chantier a commencé, et un historique dont l'ordre change ne se relit pas.");
            }

            phase.Order = order;
        }

        // Only the date part is stored, and a null clears the planned date rather than keeping the
        // old one.
        phase.PlannedStart = plannedStart?.Date;
        phase.PlannedEnd = plannedEnd?.Date;
        await _unitOfWork.SaveChangesAsync();

        // Le recalcul de cumul est propre au site : on repasse par la liste du
        // même chantier pour récupérer le DTO à jour, sans le recalculer ici.
        var phases = await GetPhasesAsync(SiteOf(phase));

        // First throws if the saved phase is absent from the site list; the phase was loaded by id
        // just before, so it is expected there.
        return phases.First(dto => dto.Id == phaseId);
    }

    #endregion
}
