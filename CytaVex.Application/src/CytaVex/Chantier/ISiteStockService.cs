using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Carriers;

namespace CytaVex.Chantier;

/// <summary>
/// Site stock. The catalogue is one list for the whole business; the quantity is always
/// per site. Consumption issued to a construction site is cost of that project, and a
/// consumption can remember the phase it was issued to.
/// </summary>
public interface ISiteStockService
{
    /// <summary>
    /// Articles form one catalogue shared by every site; inactive ones stay hidden unless asked
    /// for, so old movements can still name them.
    /// </summary>
    Task<List<StockArticleDto>> GetArticlesAsync(bool includeInactive = false);
    Task<StockArticleDto> SaveArticleAsync(SaveStockArticleDto input);

    /// <summary>
    /// Quantities held on one carrier only; the same article on another site is a separate row.
    /// </summary>
    Task<List<StockRowDto>> GetStockAsync(CarrierRef carrier);
    Task<List<StockRowDto>> GetAllStockAsync();
    Task<List<StockMovementDto>> GetMovementsAsync(CarrierRef carrier, Guid? articleId = null);
    /// <summary>
    /// Movements across all carriers, capped by take, which defaults to 200.
    /// </summary>
    Task<List<StockMovementDto>> GetAllMovementsAsync(int take = 200);

    Task<StockMovementDto> EnterAsync(CarrierRef carrier, Guid articleId, decimal quantity, decimal unitCost, DateTime date, string? note = null);
    /// <summary>
    /// A consumption can name the phase it went to; overrideReason travels with the call so the
    /// reason is kept alongside the movement.
    /// </summary>
    Task<StockMovementDto> ConsumeAsync(CarrierRef carrier, Guid articleId, decimal quantity, DateTime date, Guid? phaseId = null, string? note = null, string? overrideReason = null);
    /// <summary>
    /// Takes the counted quantity, not a difference; the adjustment movement is what brings the
    /// recorded stock to that count.
    /// </summary>
    Task<StockMovementDto> AdjustAsync(CarrierRef carrier, Guid articleId, decimal countedQuantity, string reason, DateTime date);
    /// <summary>
    /// A transfer yields two movements, one leaving the source carrier and one arriving on the
    /// target, so each side's stock stays its own.
    /// </summary>
    Task<(StockMovementDto leaving, StockMovementDto arriving)> TransferAsync(CarrierRef from, CarrierRef to, Guid articleId, decimal quantity, DateTime date);

    /// <summary>
    /// What the actual material cost of the carrier so far — priced, unlike the estimate.
    /// </summary>
    Task<decimal> ConsumedValueAsync(CarrierRef carrier);
}
