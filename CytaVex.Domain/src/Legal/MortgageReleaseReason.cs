namespace CytaVex.Legal;

public enum MortgageReleaseReason
{
    Repayment = 0,
    Sale = 1,
}
