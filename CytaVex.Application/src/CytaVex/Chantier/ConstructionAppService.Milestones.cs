/*
 * Builds one site's milestone timeline. Phase names for the site are read into an id-to-name map,
 * then the site's milestones are read in ascending planned-date order and each is labelled from
 * that map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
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

    #endregion

    #region Milestones / timeline

    public async Task<List<ConstructionMilestoneDto>> GetMilestonesAsync(CarrierRef site)
    {
        // Both queries filter on the same carrier kind and id, so only this site's phases can name
        // its milestones.
        var phaseNames = await _phases.GetAll().AsNoTracking()
            .Where(p => p.CarrierType == site.Kind && p.CarrierId == site.Id)
            .Select(p => new { p.Id, p.Name })
            .ToListAsync();
        // ToDictionary throws if two phases share an Id.
        var names = phaseNames.ToDictionary(p => p.Id, p => p.Name);

        // A milestone whose PhaseId is missing from names gets an empty PhaseName, not null.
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
