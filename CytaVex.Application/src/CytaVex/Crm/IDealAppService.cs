using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Clients;

namespace CytaVex.Crm;

/// <summary>
/// Deals: who the deal is with, what it is worth, its stage and whether it was won or lost.
/// </summary>
public interface IDealAppService
{
    /// <summary>
    /// With openOnly, deals that are closed are left out.
    /// </summary>
    Task<List<DealDto>> GetAllAsync(bool openOnly = false);

    Task<Domain.PagedResultDto<DealDto>> GetPagedAsync(PagedDealRequestDto input);

    Task<List<DealDto>> GetForClientAsync(Guid clientId);

    Task<DealDto> GetAsync(Guid id);

    /// <summary>The units a deal is about.</summary>
    Task<List<DealPropertyDto>> GetLinkedPropertiesAsync(Guid dealId);

    /// <summary>The deals that have named a unit.</summary>
    Task<List<DealDto>> GetDealsForPropertyAsync(PropertyKind kind, Guid propertyId);

    /// <summary>
    /// The label is passed with the link so the deal can show the unit by name.
    /// </summary>
    Task LinkPropertyAsync(Guid dealId, PropertyKind kind, Guid propertyId, string propertyLabel);

    Task UnlinkPropertyAsync(Guid dealId, PropertyKind kind, Guid propertyId);

    /// <summary>
    /// Called when a unit is reserved for a buyer.
    /// </summary>
    Task OnPropertyReservedAsync(PropertyKind kind, Guid propertyId, Guid buyerClientId, string propertyLabel);

    /// <summary>
    /// One call both creates and updates a deal.
    /// </summary>
    Task<DealDto> SaveAsync(SaveDealDto input);

    Task DeleteAsync(Guid id);

    /// <summary>Closes the deal when the stage is a terminal one; the stage still moves either way.</summary>
    Task<DealDto> SetStageAsync(Guid id, DealStage stage, LossReason lossReason = LossReason.None, string? lossNote = null);

    /// <summary>
    /// Gets the deal for a unit, creating it if the buyer has never had one.
    /// </summary>
    Task<DealDto> EnsureForPropertyAsync(Guid clientId, PropertyKind kind, Guid propertyId, string propertyName, DealStage stage, decimal? amount = null);

    /// <summary>Deals in each stage, in stage order.</summary>
    Task<List<DealStageCountDto>> GetPipelineAsync();

    /// <summary>Conversion over a window, won against lost.</summary>
    Task<DealConversionDto> GetConversionAsync(DateTime? from = null, DateTime? to = null);
}
