namespace CytaVex.Legal;

public enum LegalChainStatus
{
    Active = 0,
    InProgress = Active,
    Open = Active,
    Completed = 1,
    Sold = Completed,
    ClosedWithoutOutcome = 2,
}
