using CytaVex.Crm.Dtos;

namespace CytaVex.Sales;

/// <summary>
/// Resolves which commercial rep should be stamped on a commission once the
/// buyer client is known.
///
/// A sale may carry several devis (rounds of negotiation), so <b>any</b> of
/// them for the exact property <i>and</i> the exact buyer counts — when the
/// buyer signed one quote, that quote's rep is the commercial who closed the
/// deal. Among multiple qualifying quotes the newest (<c>SentAt</c>, else the
/// creation time) wins. Falling back on the reservation interaction covers a
/// walk-in buyer with no quote at all.
///
/// Returns <c>null</c> when there is no evidence of who dealt with this buyer
/// on <b>this</b> property — e.g. the lead was just conjured up by a seller
/// telephone-booking and nothing has been attributed to anyone yet. In that
/// case we deliberately leave the seller untouched rather than stamping the
/// caller: that caller is, by definition, the *default* owner of the seller
/// timeline (because they ran the transaction), but other reps may already
/// have interactions with this person that don't move the seller.
///
/// Pure — holds no I/O — so the rule is unit-testable on its own.
/// </summary>
public static class CommissionSellerResolution
{
    /// <summary>Observation event that records a buyer reserving the property.</summary>
    public const string ReservationEvent = "Réservation";

    /// <summary>
    /// Signed quotes win over the reservation record: when the buyer signed at least one quote for
    /// this property, the reservation timeline is never consulted. Empty sequences on both sides
    /// yield null, not an exception.
    /// </summary>
    public static long? Resolve(
        IEnumerable<QuoteDto> propertyQuotes,
        IEnumerable<PartyInteractionDto> propertyTimeline,
        Guid buyerClientId)
    {
        // The cast to long? makes FirstOrDefault return null on no match instead of 0, which would
        // otherwise look like a real user id and stop the fallback.
        var quoteRep = propertyQuotes
            .Where(q => q.Status == QuoteStatus.Signe && q.ClientId == buyerClientId)
            .OrderByDescending(q => q.SentAt ?? q.CreationTime)
            .Select(q => (long?)q.SellerUserId)
            .FirstOrDefault();
        // A signed quote always yields a non-null id here, since SellerUserId on a quote is a
        // non-nullable long.
        if (quoteRep is not null) return quoteRep;

        // Only the newest reservation counts, whoever booked it and whichever client it concerns;
        // a null PerformedByUserId on that newest entry returns null even if older entries carry a
        // user.
        return propertyTimeline
            .Where(i => i.Subject == ReservationEvent)
            .OrderByDescending(i => i.OccurredAt)
            .Select(i => i.PerformedByUserId)
            .FirstOrDefault();
    }
}
