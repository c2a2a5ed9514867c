namespace CytaVex.Ai;

/// <summary>
/// What a reading run achieved — returned by
/// <see cref="Services.IAiDocumentReadingService.ReadNextAsync"/>, and
/// surfaced as a number/letter by the console job afterwards.
/// </summary>
/// <remarks>
/// <para><c>Remaining</c> is re-counted after the run, not predicted before
/// it, so it is a truthful "still to look at" count.</para>
/// <para><c>Unreachable</c> is the failures that made no request at all
/// because the provider or the model would not accept one.
/// <c>Unavailable</c> names what happened when the whole batch did not get
/// far enough to settle anything; such a batch is left alone for the next
/// run rather than recorded.</para>
/// </remarks>
public sealed record DocumentReadingOutcome(
    int Read,
    int Settled,
    int Failed,
    int Remaining,
    int Unreachable = 0,
    string? Unavailable = null)
{
    /// <summary>True when the batch could be read — no reason is given in <see cref="Unavailable"/>.</summary>
    public bool Succeeded => Unavailable is null;
}
