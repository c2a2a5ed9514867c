namespace CytaVex.Rentals;

/// <summary>What is decided once the building's real charges are known after a
/// provisions-based invoicing cycle. Collected: a balance to collect from the tenant.
/// CreditedOnNextRent: provisions exceed real charges, credited on the next rent.
/// Refunded: direct reimbursement.</summary>
public enum ChargeSettlementOutcome
{
    /// <summary>
    /// Zero value, so a settlement defaults to Pending until the real charges are known.
    /// </summary>
    Pending = 0,
    Collected = 1,
    CreditedOnNextRent = 2,
    Refunded = 3,
    CreditedOnRent = CreditedOnNextRent,
}
