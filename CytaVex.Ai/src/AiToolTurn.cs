using CytaVex.Modularity;

namespace CytaVex.Ai;

/// <summary>A tool the model asked for, with the arguments it wrote.</summary>
public sealed record AiToolCall(string Name, IReadOnlyDictionary<string, string> Arguments);

/// <summary>One call already made in this turn and what it gave, replayed to the model.</summary>
public sealed record AiToolExchange(AiToolCall Call, AiToolResult Result);

/// <summary>
/// One answer of a provider that can use tools: either a text, or a call to run, never both.
/// <see cref="Error"/> is set when the provider could not answer.
/// </summary>
public sealed record AiToolTurn(
    string? Text,
    AiToolCall? Call,
    string? Model,
    int InputTokens,
    int OutputTokens,
    string? Error);

/// <summary>A piece of a streamed tool turn: some text as it comes, and the whole turn at the end.</summary>
public sealed record AiToolChunk(string? Text, AiToolTurn? Turn);

/// <summary>One step of the work shown while the assistant answers.</summary>
public sealed class AiStep
{
    public AiStep(AiStepKind kind, string label)
    {
        Kind = kind;
        Label = label;
    }

    public AiStepKind Kind { get; }

    public string Label { get; }

    /// <summary>A finished step; an unfinished one is still running.</summary>
    public bool IsDone { get; init; }

    /// <summary>How long the step took, zero while it runs.</summary>
    public TimeSpan Duration { get; init; }
}

/// <summary>
/// A question a tool asked the user before it could act: the next question of the user answers it,
/// and the same call is handed back to the model with that answer.
/// </summary>
public sealed record AiPendingPrecision(AiToolCall Call, string Question, string? Domain);

/// <summary>The monthly consumption a provider reports: used and allowed.</summary>
public sealed class AiQuota
{
    /// <summary>No quota known: nothing is counted, nothing is refused.</summary>
    public static readonly AiQuota Unlimited = new(0, 0);

    public AiQuota(long used, long limit)
    {
        Used = used;
        Limit = limit;
    }

    public long Used { get; }

    /// <summary>Zero or less means no limit.</summary>
    public long Limit { get; }

    public bool IsUnlimited => Limit <= 0;

    public long Remaining => IsUnlimited ? long.MaxValue : Math.Max(0, Limit - Used);

    public bool IsExhausted => !IsUnlimited && Used >= Limit;

    /// <summary>Nine tenths or more of the limit are used.</summary>
    public bool IsNearlyExhausted => !IsUnlimited && Used * 10 >= Limit * 9;
}

/// <summary>The vectors a provider made from texts, in the order of the texts.</summary>
public sealed record AiEmbeddings(bool Succeeded, IReadOnlyList<float[]> Vectors, string? Model, string? Failure)
{
    public static AiEmbeddings Ok(IReadOnlyList<float[]> vectors, string? model) => new(true, vectors, model, null);

    public static AiEmbeddings Unavailable(string reason) => new(false, Array.Empty<float[]>(), null, reason);
}

/// <summary>What the semantic index keeps beside a vector.</summary>
public static class AiVector
{
    /// <summary>The SHA-256 of the text, in lower-case hex: an unchanged text is not embedded again.</summary>
    public static string Hash(string text)
        => Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty)));
}

/// <summary>One call of the assistant, as the usage log records it.</summary>
public sealed class AiUsageEntry
{
    public Guid Id { get; init; } = Guid.NewGuid();

    public DateTime Moment { get; init; } = DateTime.Now;

    public long? UserId { get; init; }

    public string Purpose { get; init; } = string.Empty;

    public string? Model { get; init; }

    public int InputTokens { get; init; }

    public int OutputTokens { get; init; }

    public bool Succeeded { get; init; }
}
