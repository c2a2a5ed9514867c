using System;

namespace CytaVex.Ai;

/// <summary>
/// The usage log a caller supplies when it does not need one.
/// </summary>
public sealed class NullAiUsageLog : IAiUsageLog
{
    /// <summary>The shared instance.</summary>
    public static readonly NullAiUsageLog Instance = new();

    /// <inheritdoc />
    public Guid Record(AiUsageEntry entry) => entry.Id;

    /// <inheritdoc />
    public void SetDecision(Guid entryId, AiDecision decision)
    {
    }
}
