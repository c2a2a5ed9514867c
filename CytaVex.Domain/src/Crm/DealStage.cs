namespace CytaVex.Crm;

/// <summary>
/// Stage of a deal in the sales funnel; the other names are aliases of the same stages.
/// </summary>
public enum DealStage
{
    New = 0,
    NewLead = New,
    Opened = New,
    Open = New,
    Contacted = 1,
    Qualified = 2,
    Viewing = 3,
    Visit = Viewing,
    VisitDone = Viewing,
    Offer = 4,
    OfferMade = Offer,
    Negotiating = 5,
    Negotiation = Negotiating,
    Reservation = 6,
    Reserved = Reservation,
    Won = 7,
    Sold = Won,
    Lost = 8,
    Closed = 9,
}
