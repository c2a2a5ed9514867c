/*
 * Covers AiGate's ordered checks and what a closed gate means for AiClient: no provider call and
 * no log entry on any of the three call paths. Also checks that a recorded decision lands on the
 * entry of its own call. The last test checks that AiConversationEngine shares screen fields with
 * the model only at the wider sharing level.
 */
namespace CytaVex.Ai.Tests;

/// <summary>The consent gate and the sharing level: nothing reaches a provider past them.</summary>
public class GateTests
{
    /// <summary>
    /// The first row fails both the licence and connectivity checks yet still reports NotLicensed,
    /// which fixes the order: licence, consent, consent version, connectivity.
    /// </summary>
    [Theory]
    [InlineData(false, true, 1, false, AiAvailability.NotLicensed)]   // licence first, even offline
    [InlineData(true, false, 1, true, AiAvailability.NoConsent)]
    [InlineData(true, true, 0, true, AiAvailability.ConsentOutdated)]
    [InlineData(true, true, 1, false, AiAvailability.Offline)]
    [InlineData(true, true, 1, true, AiAvailability.Available)]
    public void Gate_reports_the_first_check_that_fails(bool licensed, bool consented, int textVersion, bool online, AiAvailability expected)
    {
        var gate = new AiGate(new TestEnvironment
        {
            IsLicensed = licensed,
            Consent = consented ? new AiConsent("admin", DateTime.UtcNow, textVersion) : null,
            IsOnline = online,
        });

        Assert.Equal(expected, gate.Availability);
    }

    [Fact]
    public void Only_a_licensed_administrator_may_give_consent()
    {
        Assert.True(new AiGate(new TestEnvironment()).CanGiveConsent);
        Assert.False(new AiGate(new TestEnvironment { IsCurrentUserAdministrator = false }).CanGiveConsent);
        Assert.False(new AiGate(new TestEnvironment { IsLicensed = false }).CanGiveConsent);
    }

    [Fact]
    public async Task A_closed_gate_stops_every_call_before_the_provider()
    {
        var provider = new Provider("ok");
        var usage = new UsageLog();
        // Only consent is missing, so the gate is closed even though the provider itself would
        // answer "ok".
        var client = new AiClient(provider, new AiGate(new TestEnvironment { Consent = null }), usage: usage);
        var request = new AiRequest("test", new Dictionary<string, string> { ["question"] = "q" });

        var answer = await client.AskAsync(request);
        var streamed = new List<string>();
        await foreach (var part in client.StreamAsync(request))
            streamed.Add(part);
        // On the tool path, a closed gate is reported as ToolsUnavailable rather than as a failed
        // answer.
        var withTools = await client.AskWithToolsAsync(request, new AiToolbox(_ => true), default);

        Assert.False(answer.Succeeded);
        Assert.Empty(streamed);
        Assert.True(withTools.ToolsUnavailable);
        Assert.Equal(0, provider.Calls);
        Assert.Empty(usage.Entries);
    }

    [Fact]
    public async Task Each_call_is_logged_and_its_decision_recorded_on_its_entry()
    {
        var usage = new UsageLog();
        var client = new AiClient(new Provider("ok"), new AiGate(new TestEnvironment()), usage: usage, userId: () => 7);

        await client.AskAsync(new AiRequest("lecture", new Dictionary<string, string>()));
        // The decision is addressed by LastEntryId, the id that Record returned for this call.
        client.RecordDecision(client.LastEntryId, AiDecision.Amended);

        var entry = Assert.Single(usage.Entries);
        Assert.Equal(entry.Id, client.LastEntryId);
        // The userId delegate supplies 7, and the 10 and 5 tokens come from the Provider double.
        Assert.Equal((7L, "lecture", 10, 5, true), (entry.UserId.Value, entry.Purpose, entry.InputTokens, entry.OutputTokens, entry.Succeeded));
        Assert.Equal(AiDecision.Modified, usage.Decisions[entry.Id]);
    }

    [Fact]
    public void Screen_fields_travel_only_at_the_extended_sharing_level()
    {
        var level = AiSharingLevel.Default;
        // Only the sharing-level delegate is needed here; because it reads the local through a
        // closure, changing level between calls changes what SharedFields returns.
        var engine = new AiConversationEngine(null, null, () => level)
        {
            Context = new AiScreenContext("client", new Dictionary<string, string> { ["telephone"] = "0550" }),
        };

        var minimal = engine.SharedFields("qui est-ce ?");
        level = AiSharingLevel.My;
        var extended = engine.SharedFields("qui est-ce ?");

        // The screen name is shared even at the default level, while the "telephone" field appears
        // only at My.
        Assert.Equal("client", minimal["ecran"]);
        Assert.False(minimal.ContainsKey("telephone"));
        Assert.Equal("0550", extended["telephone"]);
    }
}
