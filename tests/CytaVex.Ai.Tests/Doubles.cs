/*
 * Hand-built test doubles for the AI tests. The environment passes every gate check unless a test
 * overrides one init property. The provider returns a fixed answer, or an unavailable answer when
 * given null. The usage log keeps entries and decisions in memory. The helper builds a delegate
 * tool that returns fixed rows.
 */
using CytaVex.Modularity;

namespace CytaVex.Ai.Tests;

/// <summary>The environment the tests start from: behind the licence check, the rest set per test.</summary>
sealed class TestEnvironment : IAiEnvironment
{
    public bool IsLicensed { get; init; } = true;
    /// <summary>
    /// Consent is given at the current consent text version, so the gate treats it as up to date;
    /// GateTests passes version 0 instead to get an outdated consent.
    /// </summary>
    public AiConsent Consent { get; init; } = new("admin", DateTime.UtcNow, AiConsentText.Version);
    public bool IsCurrentUserAdministrator { get; init; } = true;
    public bool IsOnline { get; init; } = true;
}

/// <summary>A provider that answers the given text and counts its calls.</summary>
sealed class Provider(string answer) : IAiProvider
{
    public int Calls { get; private set; }
    public AiRequest Last { get; private set; }
    public string DisplayName => "test";

    public Task<AiAnswer> AskAsync(AiRequest request, CancellationToken cancellationToken = default)
    {
        Calls++;
        Last = request;
        // A null answer yields an unavailable result. Any other answer is returned with model "m",
        // 10 input tokens and 5 output tokens, the figures GateTests checks on the log entry.
        return Task.FromResult(answer is null ? AiAnswer.Unavailable("hors service") : AiAnswer.Ok(answer, "m", 10, 5));
    }

    public Task<AiAnswer> TestAsync(CancellationToken cancellationToken = default) => AskAsync(null, cancellationToken);
}

sealed class UsageLog : IAiUsageLog
{
    public List<AiUsageEntry> Entries { get; } = [];
    public Dictionary<Guid, AiDecision> Decisions { get; } = [];
    public Guid Record(AiUsageEntry entry) { Entries.Add(entry); return entry.Id; }
    public void SetDecision(Guid entryId, AiDecision decision) => Decisions[entryId] = decision;
}

static class Tool
{
    public static IAiTool Of(string name, string permission, params string[] rows)
        => new DelegateAiTool(name, "outil " + name, "je lis " + name, permission, (_, _) => Task.FromResult(new AiToolResult(rows, false, "source " + name)));
}
