using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Listings;

/// <summary>Séjours sur un listing : disponibilité sans chevauchement, cycle de vie
/// (confirmé → arrivé → parti → réglé) et encaissement — le versement se constate, il ne se
/// décide jamais (l'argent part à la sortie des lieux, pas à la réservation).</summary>
public interface IListingBookingAppService
{
    /// <summary>
    /// All filters are optional; the date range matches stays that overlap it, as in GetPagedAsync.
    /// </summary>
    Task<List<ListingBookingDto>> GetAllAsync(Guid? listingId = null, ListingBookingStatus? status = null,
        DateTime? from = null, DateTime? to = null);

    /// <summary>Page serveur + filtres (listing, statut, plage) + recherche libre (nom,
    /// téléphone, listing) + tri allow-listé. Le filtre plage porte sur le SÉJOUR
    /// (chevauchement avec la plage demandée).</summary>
    Task<PagedResultDto<ListingBookingDto>> GetPagedAsync(PagedBookingsRequestDto input);
    /// <summary>
    /// Looks up one stay by id, whatever its status.
    /// </summary>
    Task<ListingBookingDto> GetAsync(Guid id);

    /// <summary>Crée ou met à jour le séjour — refuse un chevauchement (erreur : la chambre est prise).</summary>
    Task<ListingBookingDto> SaveAsync(SaveListingBookingDto input);

    /// <summary>Pending → Confirmed. Rejouable sur un déjà-confirmé (idempotent).</summary>
    Task<ListingBookingDto> ConfirmAsync(Guid id);

    /// <summary>Confirmed → Arrived (l'occupant est dans les lieux).</summary>
    Task<ListingBookingDto> CheckInAsync(Guid id);

    /// <summary>Arrived → Departed (départ). Le ménage est à constater ; le séjour reste
    /// détenu jusqu'au règlement.</summary>
    Task<ListingBookingDto> CheckOutAsync(Guid id);

    /// <summary>Règle le séjour au départ : encaisse li montant dans la caisse choisie. Soldé
    /// (montant ≥ reste dû) → rentré au coffre → Settled. Sinon → reste en Carnet.</summary>
    Task<ListingBookingDto> SettleAsync(Guid id, decimal amount, Cashiers.CashierType method = Cashiers.CashierType.Cash, Guid? cashierId = null);

    /// <summary>Annule (motif obligatoire), avec remboursement partiel optionnel :
    /// <paramref name="retained"/> = part retenue (acompte gardé), <paramref name="refunded"/>
    /// = part remboursée. Tous les jours ANNULABLES ; le remboursement plafonne L'ENCAISSÉ.
    /// Non modifiables (motif), jamais supprimés.</summary>
    Task<ListingBookingDto> CancelAsync(Guid id, string reason,
        decimal? retained = null, decimal? refunded = null);

    /// <summary>Suppression d'une saisie — uniquement si elle n'a jamais été confirmée ni
    /// vécue (Pending ou Cancelled) : un séjour confirmé se re-trace par son annulation.</summary>
    Task DeleteAsync(Guid id);

    /// <summary>Dispo à la main : un séjour actif CHEVAUCHE l'intervalle ? <paramref name="ignoring"/>
    /// exclut un séjour (une modification ne se gêne pas elle-même).</summary>
    Task<bool> IsFreeAsync(Guid listingId, DateTime checkIn, DateTime checkOut, Guid? ignoring = null);
}
