namespace CytaVex.Cashiers;

/// <summary>Journal de caisse d'un jour ou d'une période.</summary>
public interface ICashJournalService
{
    /// <summary>
    /// Cash journal of a single day.
    /// </summary>
    Task<CashJournalDto> BuildAsync(DateTime day);

    Task<CashJournalDto> BuildRangeAsync(DateTime from, DateTime to);

    /// <summary>
    /// Builds and opens the cash journal of the period.
    /// </summary>
    Task OpenRangeAsync(DateTime from, DateTime to);
}
