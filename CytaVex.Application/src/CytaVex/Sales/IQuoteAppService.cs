using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Authorization;
using CytaVex.Crm;
using CytaVex.Domain;

namespace CytaVex.Sales;

/// <summary>
/// Quote lifecycle. Every user-facing change needs the Devis permission, while job and lookup entry
/// points carry none.
/// </summary>
public interface IQuoteAppService
{
    [RequiresPermission("Permissions.Ventes.Devis")]
    Task<QuoteDto> CreateDraftAsync(SaveQuoteDto input);

    [RequiresPermission("Permissions.Ventes.Devis")]
    Task<QuoteDto> UpdateDraftAsync(SaveQuoteDto input);

    /// <summary>
    /// Returns a result DTO rather than nothing, so the caller can act on the send outcome.
    /// </summary>
    [RequiresPermission("Permissions.Ventes.Devis")]
    Task<SendQuoteResultDto> SendAsync(Guid id);

    [RequiresPermission("Permissions.Ventes.Devis")]
    Task AcceptAsync(Guid id);

    /// <summary>
    /// reason is optional.
    /// </summary>
    [RequiresPermission("Permissions.Ventes.Devis")]
    Task RefuseAsync(Guid id, string? reason = null);

    [RequiresPermission("Permissions.Ventes.Devis")]
    Task CancelAsync(Guid id);

    /// <summary>
    /// Returns the new quote, so the caller can open the copy.
    /// </summary>
    [RequiresPermission("Permissions.Ventes.Devis")]
    Task<QuoteDto> DuplicateAsync(Guid id);

    /// <summary>Pour le job : expire ce qui a dépassé sa validité.</summary>
    Task<int> ExpireOverdueAsync();

    /// <summary>
    /// Pour le job : relance les devis dont la validité arrive à échéance.
    /// </summary>
    Task<int> RemindExpiringAsync();

    /// <summary>Les autres devis de ce bien encore actifs — appelé par la réservation.</summary>
    Task ExpireForReservedPropertyAsync(PropertyKind kind, Guid propertyId, Guid? exceptQuoteId = null);

    /// <summary>
    /// No permission attribute, unlike GetPagedAsync.
    /// </summary>
    Task<QuoteDto> GetAsync(Guid id);

    [RequiresPermission("Permissions.Ventes.Devis")]
    Task<PagedResultDto<QuoteDto>> GetPagedAsync(PagedQuoteRequestDto input);

    Task<List<QuoteDto>> GetForClientAsync(Guid clientId);
    Task<List<QuoteDto>> GetForPropertyAsync(PropertyKind kind, Guid propertyId);

    /// <summary>
    /// Le devis comme document.
    /// </summary>
    [RequiresPermission("Permissions.Ventes.Devis")]
    Task<QuoteDocumentDto> OpenDocumentAsync(Guid id);
}
