namespace CytaVex.Cashiers;

/// <summary>
/// Days a deposited cheque has been sitting at the bank before it is
/// credited.
/// </summary>
public static class ChequeDepositWait
{
    /// <summary>
    /// Once credited the count is zero; a deposit date later than today also yields zero rather
    /// than a negative.
    /// </summary>
    public static int DaysWaiting(DateTime depositedOn, DateTime? creditedAt, DateTime today)
    {
        if (creditedAt is not null)
        {
            return 0;
        }

        return Math.Max(0, (today.Date - depositedOn.Date).Days);
    }
}
