namespace CytaVex.Legal;

/// <summary>
/// The milestones of a sale's legal path, in their order: the reservation contract (off plan) or
/// the preliminary contract (completed unit), the signed deed, the handover of the keys.
/// </summary>
public enum LegalStepKind
{
    Reservation = 0,
    Compromise = 1,
    DeedSigned = 2,
    Delivery = 3,
}
