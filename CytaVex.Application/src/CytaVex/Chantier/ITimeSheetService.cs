using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Carriers;

namespace CytaVex.Chantier;

/// <summary>
/// The hours every employee put in, and what those hours amount to.
/// </summary>
public interface ITimeSheetService
{
    /// <summary>
    /// Reads one week of one site, starting at weekStart.
    /// </summary>
    Task<TimeWeekDto> GetWeekAsync(CarrierRef site, DateTime weekStart);
    /// <summary>
    /// Zero writes an absence (the cell stays in the week); <paramref name="phaseId"/> empty
    /// means overhead, which is still real time.
    /// </summary>
    Task SetAsync(CarrierRef site, Guid employeeId, DateTime date, decimal fraction, Guid? phaseId = null, string? reason = null);
    /// <summary>
    /// Copies the previous week's entries into this week and reports how many were written and how
    /// many were skipped.
    /// </summary>
    Task<(int written, int skipped)> CopyPreviousWeekAsync(CarrierRef site, DateTime weekStart);
    /// <summary>
    /// Locking and unlocking go by week alone, with no site, so they reach every site for that
    /// week.
    /// </summary>
    Task LockWeekAsync(DateTime weekStart);
    Task UnlockWeekAsync(DateTime weekStart);
    /// <summary>
    /// Every recorded day in one list, so callers do not have to ask week by week.
    /// </summary>
    Task<List<TimeEntry>> EntriesAsync(CarrierRef site);
}
