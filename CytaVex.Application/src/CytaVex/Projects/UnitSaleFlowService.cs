using CytaVex.Clients;
using CytaVex.Crm;
using CytaVex.Legal;
using CytaVex.Sales;

namespace CytaVex.Projects;

/// <summary>
/// La suite métier d'une vente ou d'une réservation — contrôles réglementaires,
/// opportunité, devis, journal, provision de commission — pour les trois natures
/// de bien vendable.
/// </summary>
public class UnitSaleFlowService : IUnitSaleFlowService
{
    private readonly IFgcmpiService _fgcmpi;
    private readonly IQuoteAppService _quotes;
    private readonly IDealAppService _deals;
    private readonly IPartyInteractionAppService _interactions;
    private readonly ICommissionAppService _commissions;
    private readonly IClientAppService _clients;
    private readonly IReservationOptionService _reservationOptions;

    public UnitSaleFlowService(IFgcmpiService fgcmpi, IQuoteAppService quotes, IDealAppService deals,
        IPartyInteractionAppService interactions, ICommissionAppService commissions, IClientAppService clients,
        IReservationOptionService reservationOptions)
    {
        _fgcmpi = fgcmpi;
        _quotes = quotes;
        _deals = deals;
        _interactions = interactions;
        _commissions = commissions;
        _clients = clients;
        _reservationOptions = reservationOptions;
    }

    /// <summary>
    /// Only the entry into Reserved or Sold runs the project check; a move from Reserved to Sold,
    /// or back and forth between them, is not checked again.
    /// </summary>
    public async Task EnsureSaleAllowedAsync(Guid projectId, Guid unitId, Status oldStatus, Status newStatus)
    {
        if (newStatus is Status.Reserved or Status.Sold && oldStatus is not (Status.Reserved or Status.Sold))
        {
            await _fgcmpi.EnsureSaleAllowedForProjectAsync(projectId, unitId);
        }
    }

    public async Task OnUnitCommittedAsync(PropertyKind kind, Guid unitId, string unitName, Guid clientId,
        Status newStatus, decimal saleAmount)
    {
        // Available and Unavailable transitions trigger nothing here: no quote expiry, CRM entry,
        // commission or option.
        if (newStatus is not (Status.Reserved or Status.Sold))
        {
            return;
        }

        // Une réservation/vente annule les propositions encore ouvertes sur ce bien.
        await _quotes.ExpireForReservedPropertyAsync(kind, unitId);

        // CRM — opportunité + journal
        await _deals.OnPropertyReservedAsync(kind, unitId, clientId, unitName);
        // The buyer may come back null; the journal and the provision then fall back to a null
        // name or an empty string rather than failing.
        var buyer = await _clients.GetClientByIdAsync(clientId);
        await _interactions.LogSubjectEventAsync(ActivitySubjectType.Property, unitId,
            newStatus == Status.Sold ? "Vente confirmée" : "Réservation", buyer?.FullName);

        // Comptabilité — provision de la commission, une fois à la vente.
        // Le vendeur est figé à ce moment-là, résolu à partir des devis, du journal
        // et de l'acquéreur.
        if (newStatus == Status.Sold)
        {
            // The seller is resolved only at Sold, from the quotes and timeline as they stand now,
            // so a direct Available to Sold still provisions once.
            var quotes = await _quotes.GetForPropertyAsync(kind, unitId);
            var timeline = await _interactions.GetSubjectTimelineAsync(ActivitySubjectType.Property, unitId);
            var sellerId = CommissionSellerResolution.Resolve(quotes, timeline, clientId);
            await _commissions.ProvisionForSaleAsync(kind, unitId, unitName, clientId,
                buyer?.FullName ?? string.Empty, saleAmount, sellerId);
        }

        // Option valant réservation : ouverte au Réservé, refermée à la vente.
        var propertyKind = kind switch
        {
            PropertyKind.Local => "local",
            PropertyKind.Parking => "parking",
            _ => "apartment",
        };
        // Every status reaching this point is Reserved or Sold, so the else branch is the sale:
        // the option opened on reservation is closed there.
        if (newStatus == Status.Reserved)
        {
            await _reservationOptions.OpenAsync(propertyKind, unitId, clientId, saleAmount);
        }
        else
        {
            await _reservationOptions.CloseForSaleAsync(propertyKind, unitId);
        }
    }
}
