using System;
using System.Threading.Tasks;

namespace CytaVex.Listings;

/// <summary>Conclusion d'une revente de gré à gré (vente LongListing) : passage en vendu
/// + clôture du mandat par la DATE DE VENTE ; annulation = retour aux en-vente ACTIFS
/// du portail (à republier — jamais automatique côté publication).</summary>
public interface IListingSaleService
{
    /// <summary>
    /// Read the state before confirming or cancelling a sale.
    /// </summary>
    Task<ListingSaleStateDto> GetStateAsync(Guid listingId);
    /// <summary>
    /// Marks the listing sold and closes its mandate on the sale date.
    /// </summary>
    Task ConfirmSaleAsync(Guid listingId);
    /// <summary>
    /// Puts the listing back among active listings for sale, but it has to be republished by hand.
    /// </summary>
    Task CancelSaleAsync(Guid listingId);
}
