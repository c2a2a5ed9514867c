namespace CytaVex.Rentals;

/// <summary>Crédit encaissement loyer / débit honoraires de gestion / débit reversement
/// proprietaire.</summary>
public enum OwnerLedgerKind
{
    /// <summary>
    /// Zero value, so an unset entry kind reads as RentCollected.
    /// </summary>
    RentCollected = 0,
    FeeRetained = 1,
    Payout = 2,
    Credit = RentCollected,
    Collected = RentCollected,
    Fee = FeeRetained,
    PaidOut = Payout,
}
