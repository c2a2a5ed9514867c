using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Platform.Contracts;
using CytaVex.Application.Contracts.Chantier;
using CytaVex.Carriers;
using CytaVex.Domain;

namespace CytaVex.Chantier;

/// <summary>
/// Application service to manage construction phases and milestones (timeline).
/// </summary>
public partial class ConstructionAppService :
    AppServiceBase,
    IConstructionAppService
{
    #region Phases

    /// <summary>
    /// Lists every phase of the given site with its task count. A phase with no tasks gets a count
    /// of zero.
    /// </summary>
    public async Task<List<ConstructionPhaseDto>> GetPhasesAsync(CarrierRef site)
    {
        var phases = await _phases.GetAll().AsNoTracking()
            .Where(p => p.CarrierType == site.Kind && p.CarrierId == site.Id)
            .ToListAsync();

        // The grouping and counting run in the database, so only one row per phase comes back. For
        // example, tasks on phases 3, 3 and 7 yield {3: 2, 7: 1}.
        var taskCounts = await _phaseTasks.GetAll().AsNoTracking()
            .Where(t => t.CarrierType == site.Kind && t.CarrierId == site.Id)
            .GroupBy(t => t.PhaseId)
            .Select(g => new { PhaseId = g.Key, Count = g.Count() })
            .ToListAsync();

        var countByPhaseId = taskCounts.ToDictionary(x => x.PhaseId, x => x.Count);

        var dtos = phases.MapTo<List<ConstructionPhaseDto>>();
        // A phase missing from the counts has no tasks, so GetValueOrDefault gives it zero.
        dtos.ForEach(dto => dto.TaskCount = countByPhaseId.GetValueOrDefault(dto.Id));
        return dtos;
    }

    #endregion

    #region Milestones / timeline

    public async Task<List<ConstructionMilestoneDto>> GetMilestonesAsync(CarrierRef site)
    {
        // Phase names are loaded first so each milestone can show its phase name without a join.
        var phaseNames = await _phases.GetAll().AsNoTracking()
            .Where(p => p.CarrierType == site.Kind && p.CarrierId == site.Id)
            .Select(p => new { p.Id, p.Name })
            .ToListAsync();
        var names = phaseNames.ToDictionary(p => p.Id, p => p.Name);

        // Milestones are ordered by planned date. A milestone whose phase is not among this site's
        // phases gets an empty phase name.
        var milestones = await _milestones.GetAll().AsNoTracking()
            .Where(m => m.CarrierType == site.Kind && m.CarrierId == site.Id)
            .OrderBy(m => m.PlannedDate)
            .Select(m => new ConstructionMilestoneDto
            {
                Id = m.Id,
                PhaseId = m.PhaseId,
                PhaseName = names.GetValueOrDefault(m.PhaseId, string.Empty),
                Carrier = m.Carrier,
                Name = m.Name,
                PlannedDate = m.PlannedDate,
                ReachedDate = m.ReachedDate
            })
            .ToListAsync();

        return milestones;
    }

    #endregion
}
