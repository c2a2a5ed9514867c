namespace CytaVex.Crm;

/// <summary>
/// Scores the open leads (deals) so the pipeline shows the hottest first; the CRM module
/// provides the scorer.
/// </summary>
public interface ILeadScoringService
{
    /// <summary>Scores every lead that needs it; returns how many were scored and skipped.</summary>
    Task<(int Scored, int Skipped)> SweepAsync(CancellationToken cancellationToken = default);
}
