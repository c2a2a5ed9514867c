/*
 * Declares after-sales reserve operations: filtered listing and counts, saving, assigning,
 * resolving or rejecting a reserve, and recording its actual cost and a before photo. It also
 * covers project-level lookups of received units, resolved scopes and a summary.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Sav;

public interface IReserveAppService
{
    Task<List<ReserveDto>> GetAsync(ReserveFilterDto filter);
    Task<ReserveDto> GetByIdAsync(Guid id);
    Task<ReserveDto> SaveAsync(SaveReserveDto input);
    Task<ReserveDto> AssignAsync(AssignReserveDto input);
    /// <summary>
    /// The note may be null, and photoId defaults to null.
    /// </summary>
    Task<ReserveDto> ResolveAsync(Guid id, DateTime resolvedDate, string? note, Guid? photoId = null);
    Task<ReserveDto> RejectAsync(Guid id, string reason);
    Task<List<ReceivedUnitDto>> GetReceivedUnitsAsync(Guid projectId);
    Task<ReserveCountDto> CountAsync(ReserveFilterDto filter);
    Task<ReserveDetailDto> GetDetailAsync(Guid id);
    /// <summary>
    /// actualCost is nullable, so a null can be passed.
    /// </summary>
    Task<ReserveDto> SetActualCostAsync(Guid id, decimal? actualCost);
    Task<ReserveDto> AttachBeforePhotoAsync(Guid id, Guid photoId);

    /// <summary>
    /// Synthèse SAV d'un chantier — voir <see cref="ProjectSavSummaryDto"/>.
    /// </summary>
    Task<ProjectSavSummaryDto> GetProjectSavSummaryAsync(Guid projectId);

    /// <summary>
    /// Les réserves d'un chantier réellement levées.
    /// </summary>
    Task<List<ReserveScopeDto>> GetResolvedScopesAsync(Guid projectId);
}
