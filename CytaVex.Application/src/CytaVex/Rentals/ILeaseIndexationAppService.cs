using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Rentals;

/// <summary>
/// Rent indexation amendments: proposed, then applied or declined.
/// </summary>
public interface ILeaseIndexationAppService
{
    Task<List<LeaseAmendmentDto>> GetForLeaseAsync(Guid leaseId);
    Task<List<LeaseAmendmentDto>> GetPendingAsync();

    /// <summary>
    /// Propose une indexation pour chaque bail arrivé à sa date anniversaire. Ne change jamais le
    /// loyer : l'avenant reste proposé jusqu'à <see cref="ApplyAsync"/>.
    /// </summary>
    Task<IndexationRunDto> ProposeDueAsync();

    Task<LeaseAmendmentDto> ApplyAsync(Guid amendmentId);
    /// <summary>
    /// Declining always needs a reason.
    /// </summary>
    Task<LeaseAmendmentDto> DeclineAsync(Guid amendmentId, string reason);
}
