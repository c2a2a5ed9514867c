namespace CytaVex.Ai;

/// <summary>
/// The result of reading one attachment: its text and a one-line account of what
/// the reading found. NULL text means the attachment could not be read;
/// <see cref="Failure"/> then says why, and <see cref="Retryable"/> whether a
/// later attempt may succeed.
/// </summary>
public sealed record DocumentReading(string? Text, string? Summary, string? Model = null,
                                     string? Failure = null,
                                     bool Retryable = false)
{
    /// <summary>
    /// Whitespace-only text also fails, even when no failure is recorded.
    /// </summary>
    public bool Succeeded => Failure is null && !string.IsNullOrWhiteSpace(Text);

    public static DocumentReading Unavailable(string reason) => new(null, null, null, reason, false);

    /// <summary>
    /// Like Unavailable, but marks the failure as worth retrying later.
    /// </summary>
    public static DocumentReading Retry(string reason) =>
        new(null, null, null, reason, Retryable: true);
}
