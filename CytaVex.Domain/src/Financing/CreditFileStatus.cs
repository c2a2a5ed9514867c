namespace CytaVex.Financing;

public enum CreditFileStatus
{
    InConstitution = 0,
    Deposited = 1,
    Approved = 2,
    Disbursing = 3,
    Disbursed = 4,
    Rejected = 5,
    Won = 6,
    Building = InConstitution,
    EnCours = InConstitution,
    Granted = Approved,

    Refused = Rejected,
}
