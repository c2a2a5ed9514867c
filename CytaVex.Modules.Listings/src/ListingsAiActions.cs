/*
 * Supplies the listings module's single quick action, which drafts a listing's ad. The services
 * are passed as factories, and the action also receives a label key, a tone and an audience line
 * in French.
 */
using System;
using System.Collections.Generic;
using CytaVex.Company;
using CytaVex.Listings;
using CytaVex.Modularity;

namespace CytaVex.Modules.Listings;

/// <summary>The listings' quick actions: on a listing, draft its ad.</summary>
public static class ListingsAiActions
{
    public static IEnumerable<IAiQuickAction> Build(Func<IListingAppService> listings, Func<ICompanyMentions> mentions)
        => [new ListingAdAction(listings, mentions, "AiActionListingAd", "professionnel et chaleureux",
            "Elle est destinée à un portail d'annonces immobilières.")];
}
