using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Projects;

/// <summary>Transfert d'un acquéreur d'un appartement vers un autre.</summary>
public interface ILotTransferService
{
    /// <summary>
    /// Lists the apartments that the buyer of the source apartment can be moved to.
    /// </summary>
    Task<List<TransferTargetDto>> GetTargetsAsync(Guid sourceApartmentId);
    /// <summary>
    /// The target should come from GetTargetsAsync for the same source apartment.
    /// </summary>
    Task<LotTransferResultDto> TransferAsync(Guid sourceApartmentId, Guid targetApartmentId);
}
