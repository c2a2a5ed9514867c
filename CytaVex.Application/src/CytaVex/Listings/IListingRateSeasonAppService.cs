using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Listings;

/// <summary>Saisons tarifaires d'un listing + devis de séjour (tarifs par nuit + ménage).
/// Le devis n'est qu'une SUGGESTION figée à la lecture — le montant contractuel reste toujours
/// saisi à la main à la création du séjour.</summary>
public interface IListingRateSeasonAppService
{
    /// <summary>
    /// Seasons of one listing; any night they do not cover is priced at the base rate in
    /// QuoteAsync.
    /// </summary>
    Task<List<ListingRateSeasonDto>> GetAllAsync(Guid listingId);
    /// <summary>
    /// Creates or updates a season, which changes future quotes but never the amount of a stay
    /// already saved.
    /// </summary>
    Task<ListingRateSeasonDto> SaveAsync(SaveListingRateSeasonDto input);
    /// <summary>
    /// Deleting a season sends its nights back to the base rate in later quotes.
    /// </summary>
    Task DeleteAsync(Guid id);

    /// <summary>Propose le montant d'un séjour à partir des tarifs — arrivée incluse, départ exclu
    /// (mêmes JOURS que la disponibilité : un listing libéré le matin du départ se réserve le même
    /// jour). Nuits couvertes par une saison droit gagnant, les autres au tarif de base,
    /// plus le ménage. Lecture pure : jamais persiste.</summary>
    Task<StayQuoteDto> QuoteAsync(Guid listingId, DateTime checkIn, DateTime checkOut);
}
