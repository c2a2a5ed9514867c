using System;

namespace CytaVex.Ai;

/// <summary>
/// What AI work cost, compared with what came back from it.
/// </summary>
/// <remarks>
/// Token totals say what a run spent, but only the acceptance rate says
/// whether what it spent was worth anything.
/// </remarks>
public sealed record AiUsageRowDto(
    string Purpose,
    long? UserId,
    int Calls,
    int Failures,
    int InputTokens,
    int OutputTokens,
    int Accepted,
    int Refused,
    int Modified,
    int Pending)
{
    public int TotalTokens => InputTokens + OutputTokens;

    /// <summary>Share of reviewed suggestions that were accepted or modified, in percent; null when nothing was reviewed.</summary>
    public decimal? AcceptanceRate
    {
        get
        {
            // Pending is left out, so unreviewed suggestions never lower the rate.
            var reviewed = Accepted + Refused + Modified;
            if (reviewed == 0)
                return null;
            // Modified suggestions count as accepted; e.g. 3 accepted, 1 refused, 2 modified gives
            // 500/6, rounded to 83.3.
            return Math.Round((Accepted + Modified) * 100m / reviewed, 1);
        }
    }
}
