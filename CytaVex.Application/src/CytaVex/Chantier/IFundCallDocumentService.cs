using CytaVex.Print.Documents;

namespace CytaVex.Chantier;

/// <summary>
/// Appel de fonds d'un échéancier.
/// </summary>
public interface IFundCallDocumentService
{
    /// <summary>
    /// Builds and opens the fund call of the schedule.
    /// </summary>
    Task OpenAsync(Guid scheduleId);
    Task<DocumentResult> BuildAsync(Guid scheduleId);
}
