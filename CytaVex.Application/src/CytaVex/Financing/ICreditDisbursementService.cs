using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Clients;

namespace CytaVex.Financing;

/// <summary>
/// What an approval releases in tranches, and how a received disbursement is applied.
/// </summary>
public interface ICreditDisbursementService
{
    /// <summary>The tranche plan for a file.</summary>
    Task<TranchePlanDto> GetPlanAsync(Guid fileId);

    /// <summary>
    /// Replaces the plan.
    /// </summary>
    Task<TranchePlanDto> SavePlanAsync(Guid fileId, List<SaveTrancheDto> tranches);

    /// <summary>The file's schedule, for the targets a tranche can be drawn on.</summary>
    Task<List<ScheduleTargetDto>> GetScheduleTargetsAsync(Guid fileId);

    /// <summary>
    /// Applies the received amount of a tranche to the chosen schedule lines.
    /// </summary>
    Task<DisbursementResultDto> DisburseAsync(Guid trancheId, DateTime date, decimal receivedAmount, List<Guid> scheduleIds);

    /// <summary>
    /// Undoes the disbursement recorded on a tranche.
    /// </summary>
    Task CancelDisbursementAsync(Guid trancheId);
}
