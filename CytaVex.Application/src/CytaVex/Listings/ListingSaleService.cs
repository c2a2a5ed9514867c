/*
 * Handles the sale of a listing from the listing's side. GetStateAsync gathers the listing's
 * quotes through the quote service and picks the accepted one. ConfirmSaleAsync requires a
 * for-sale, unsold listing with such a quote, marks it sold, saves, and then asks the commission
 * service to provision a commission from the accepted quote's client, price and seller.
 * CancelSaleAsync reverses the availability and notifies the commission service after saving.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using CytaVex.Crm;
using CytaVex.Domain;
using CytaVex.Sales;

namespace CytaVex.Listings
{
    /// <summary>
    /// Vente d'une annonce : la vente se conclut sur le devis accepté du bien, l'annonce passe à
    /// « vendu » et la commission est provisionnée ; l'annulation remet l'annonce en disponible.
    /// </summary>
    public class ListingSaleService : AppServiceBase, IListingSaleService
    {
        private readonly IRepository<Listing, Guid> _listings;
        private readonly IQuoteAppService _quotes;
        private readonly ICommissionAppService _commissions;
        private readonly IUnitOfWork _unitOfWork;

        public ListingSaleService(IRepository<Listing, Guid> listings, IQuoteAppService quotes, ICommissionAppService commissions, IUnitOfWork unitOfWork, ICurrentUser currentUser, ICurrentCompany currentCompany)
            : base(currentUser, currentCompany)
        {
            _listings = listings;
            _quotes = quotes;
            _commissions = commissions;
            _unitOfWork = unitOfWork;
        }

        /// <summary>L'état vu depuis l'annonce : liste des devis du bien + le devis accepté s'il y en a un.</summary>
        public async Task<ListingSaleStateDto> GetStateAsync(Guid listingId)
        {
            var listing = await _listings.GetAll().AsNoTracking().FirstOrDefaultAsync(l => l.Id == listingId) ?? throw new AppException("Annonce introuvable.");
            var propertyQuotes = await _quotes.GetForPropertyAsync(PropertyKind.Listing, listingId);
            // If several quotes are accepted, the first one returned by the quote service is used;
            // if none is, AcceptedQuote is null.
            var acceptedQuote = propertyQuotes.FirstOrDefault(q => q.Status == QuoteStatus.Acceptee);
            return new ListingSaleStateDto
            {
                ListingId = listingId,
                Availability = listing.Availability,
                IsForSale = listing.Kind == ListingKindType.Vente,
                Quotes = propertyQuotes,
                AcceptedQuote = acceptedQuote,
            };
        }

        /// <summary>Conclusion de la vente : l'annonce passe à vendu.
        /// RG-4 : ne vend que ce qui est À vendre ; exige un devis accepté.</summary>
        public async Task ConfirmSaleAsync(Guid listingId)
        {
            // The listing is loaded with tracking, unlike in GetStateAsync, so the availability
            // change below is written by SaveChangesAsync.
            var listing = await _listings.GetAll().FirstOrDefaultAsync(l => l.Id == listingId) ?? throw new AppException("Annonce introuvable.");
            if (listing.Kind != ListingKindType.Vente) throw new AppException("Cette annonce n'est pas à vendre (RG-4).");
            if (listing.Availability == ListingAvailabilityType.Vendu) throw new AppException("Cette annonce est déjà vendue.");
            // GetStateAsync reloads the listing without tracking, and only its AcceptedQuote is
            // used here.
            var state = await GetStateAsync(listingId);
            var accepted = state.AcceptedQuote ?? throw new AppException("La vente se conclut sur un devis accepté — aucun ne l'est.");
            listing.Availability = ListingAvailabilityType.Vendu;
            // The sold status is saved before the commission call, so it is already stored when
            // ProvisionForSaleAsync runs.
            await _unitOfWork.SaveChangesAsync();
            // The commission is based on the accepted quote's ProposedPrice, not on a price stored
            // on the listing.
            await _commissions.ProvisionForSaleAsync(PropertyKind.Listing, listingId, accepted.PropertyLabel, accepted.ClientId, accepted.ClientName, accepted.ProposedPrice, accepted.SellerUserId);
        }

        public async Task CancelSaleAsync(Guid listingId)
        {
            var listing = await _listings.GetAll().FirstOrDefaultAsync(l => l.Id == listingId) ?? throw new AppException("Annonce introuvable.");
            // Only a sold listing can be cancelled, and it goes back to Disponible whatever its
            // state was before the sale.
            if (listing.Availability != ListingAvailabilityType.Vendu) throw new AppException("Cette annonce n'est pas vendue.");
            listing.Availability = ListingAvailabilityType.Disponible;
            await _unitOfWork.SaveChangesAsync();
            // This runs after the save, in the same order as in ConfirmSaleAsync.
            await _commissions.OnSaleCancelledAsync(PropertyKind.Listing, listingId);
        }
    }
}
