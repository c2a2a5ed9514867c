/*
 * Reads one site's construction phases, open tasks and milestones, each filtered by the carrier
 * kind and id, and turns them into per-phase DTOs and a site-level progress summary.
 * GetPhasesAsync runs three no-tracking queries and joins their results in memory by phase id.
 * GetProgressAsync loads the phases once and passes that same list to helpers for the global
 * percent, average delay and next phase name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Platform.Core.Abstractions;

namespace CytaVex.Chantier;

/// <summary>Phase + avancement + jalons + arrêts d'un aggregate.</summary>
public partial class ConstructionAppService : AppServiceBase, IConstructionAppService
{
    /// <summary>Phases avec leur avancement actif et leurs jalons.</summary>
    public async Task<List<ConstructionPhaseDto>> GetPhasesAsync(CytaVex.Carriers.CarrierRef site)
    {
        // Sorting by Order and then by Name sets the order of the returned DTO list, with Name
        // breaking ties between equal Order values.
        List<ConstructionPhase> phases = await _phases.GetAll().AsNoTracking()
          .Where(p => p.CarrierType == site.Kind && p.CarrierId == site.Id)
          .OrderBy(p => p.Order).ThenBy(p => p.Name).ToListAsync();

        var openTasks = await _tasks.GetAll().AsNoTracking()
          .Where(t => t.CarrierType == site.Kind && t.CarrierId == site.Id
            && (t.Status == ConstructionTaskStatus.Todo
              || t.Status == ConstructionTaskStatus.InProgress))
          .GroupBy(t => t.PhaseId)
          .Select(g => new { PhaseId = g.Key, Count = g.Count() })
          .ToListAsync();
        // Group keys are distinct, so building the dictionary cannot hit a duplicate key. A phase
        // missing from it reads as 0 in the mapping below.
        Dictionary<Guid, int> taskCounts = openTasks.ToDictionary(x => x.PhaseId, x => x.Count);

        // The lookup below takes the first milestone returned for a phase. With no OrderBy here,
        // the database's row order decides which date appears when a phase has several milestones.
        var milestones = await _milestones.GetAll().AsNoTracking()
          .Where(m => m.CarrierType == site.Kind && m.CarrierId == site.Id)
          .Select(m => new { m.PhaseId, m.ReachedDate })
          .ToListAsync();

        bool frozen = phases.Any(p => p.ProgressPercent > 0);

        return phases.Select(p => new ConstructionPhaseDto
        {
            Id = p.Id,
            SystemName = p.SystemName,
            Name = p.Name,
            Icon = p.Icon,
            Order = p.Order,
            StandardDurationDays = p.StandardDurationDays,
            MinDays = p.MinDays,
            MaxDays = p.MaxDays,
            Status = p.Status,
            ProgressPercent = p.ProgressPercent,
            PlannedStartDate = p.PlannedStartDate,
            PlannedEndDate = p.PlannedEndDate,
            ActualStartDate = p.ActualStartDate,
            ActualEndDate = p.ActualEndDate,
            OpenTaskCount = taskCounts.TryGetValue(p.Id, out var c) ? c : 0,
            MilestoneReachedDate = milestones.FirstOrDefault(m => m.PhaseId == p.Id)?.ReachedDate
        }).ToList();
    }

    /// <summary>Progression globale d'un aggregate (% moyen pondéré par jours).</summary>
    public async Task<ConstructionProgressDto> GetProgressAsync(CytaVex.Carriers.CarrierRef site)
    {
        List<ConstructionPhase> phases = await _phases.GetAll().AsNoTracking()
          .Where(p => p.CarrierType == site.Kind && p.CarrierId == site.Id)
          .ToListAsync();
        var (globalPercent, averageDelay) = await ComputeGlobalPercentAndDelayAsync(site, phases);
        string nextPhase = await FindNextPhaseNameAsync(site, phases);

        // IsFrozen becomes true as soon as any phase has progress above zero; for example, a
        // single phase at 5% makes it true for the whole site.
        return new ConstructionProgressDto
        {
            GlobalPercent = globalPercent,
            NextPhaseName = nextPhase,
            IsFrozen = phases.Any(p => p.ProgressPercent > 0),
            AverageDelayDays = averageDelay
        };
    }
}
