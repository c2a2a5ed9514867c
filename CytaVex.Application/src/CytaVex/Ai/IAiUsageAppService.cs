namespace CytaVex.Ai;

/// <summary>Consommation de l'assistant par mois, par usage et par utilisateur.</summary>
public interface IAiUsageAppService
{
    /// <summary>
    /// Usage grouped by month; a null since means no lower date bound.
    /// </summary>
    Task<List<AiUsageRowDto>> ByMonthAsync(DateTime? since = null);

    Task<List<AiUsageRowDto>> ByPurposeAsync(DateTime? since = null);

    Task<List<AiUsageRowDto>> ByUserAsync(DateTime? since = null);

    /// <summary>
    /// Deletes usage older than the given number of months, 24 by default, and returns the count
    /// removed.
    /// </summary>
    Task<int> PurgeOlderThanAsync(int months = 24);
}
