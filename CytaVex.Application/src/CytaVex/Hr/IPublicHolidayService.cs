using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Hr;

/// <summary>Registre des jours fériés ivoiriens : fériés fixes (seed) + MOBILES par année.</summary>
public interface IPublicHolidayService
{
    /// <summary>
    /// Returns the fixed holidays together with the movable ones recorded for that year, so a
    /// missing movable entry simply does not appear.
    /// </summary>
    Task<List<PublicHolidayDto>> GetAsync(int year);
    /// <summary>Dates fériées d'une PLAGE (bornes incluses) — pour qu'une demande exclue les jours
    /// mobiles (ex. 18 avril en 2026), pas seulement ceux codés en dur.</summary>
    Task<List<DateTime>> GetDatesAsync(DateTime from, DateTime to);
    /// <summary>
    /// The movable flag marks a holiday whose date is set year by year rather than repeated from
    /// the seed.
    /// </summary>
    Task<PublicHolidayDto> SaveAsync(Guid id, DateTime date, string name, bool isMovable);
    /// <summary>
    /// Removing a holiday changes which days later leave requests count as working days.
    /// </summary>
    Task DeleteAsync(Guid id);

    /// <summary>Férié porté au calendrier ? (consulté en lecture par la présence.)</summary>
    Task<bool> IsHolidayAsync(DateTime date);
}
