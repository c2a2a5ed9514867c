/*
 * Checks the installer core's pure helpers without a running server. ServerHealth turns each
 * tool's probe answers into a ToolHealth verdict, folds those verdicts into one overall verdict,
 * and decides when a change deserves an alert. AppSettingsOverlay reads and writes settings
 * through an overlay file layered over a base settings file in a temporary folder. Each assertion
 * pins one rule by feeding literal inputs and comparing the result.
 */
using CytaVex.Installer.Core;

namespace CytaVex.Modularity.Tests;

public sealed class ServerHealthTests
{
    /// <summary>
    /// Builds a ToolReport whose detail text comes from the name, so only the name and the health
    /// differ between reports.
    /// </summary>
    private static ToolReport Report(string name, ToolHealth health) => new(name, health, name + " detail");

    [Fact]
    public void TheOverallVerdictIsTheWorstToolAndNothingCountsAsDown()
    {
        Assert.Equal(ToolHealth.Degraded, ServerHealth.Overall([ToolHealth.Ok, ToolHealth.Degraded, ToolHealth.Ok]));
        Assert.Equal(ToolHealth.Down, ServerHealth.Overall([ToolHealth.Degraded, ToolHealth.Down]));
        // An empty list yields Down rather than Ok, so an overall verdict is never healthy when no
        // tool was probed.
        Assert.Equal(ToolHealth.Down, ServerHealth.Overall([]));
    }

    [Fact]
    public void ToolVerdictsFollowTheirAnswers()
    {
        Assert.Equal(ToolHealth.Down, ServerHealth.SqlHealth(ServiceState.Running, queryAnswered: false));
        Assert.Equal(ToolHealth.Degraded, ServerHealth.RealtimeHealth(ServiceState.Running, answered: false));
        // The arguments are whether the service answered, the list of missing models and whether
        // the scheduled task exists. No answer gives Down, and a missing model or a missing task
        // gives Degraded. A null list, which MissingModels returns when it cannot read the answer,
        // still gives Ok.
        Assert.Equal(ToolHealth.Down, ServerHealth.AiHealth(false, [], true));
        Assert.Equal(ToolHealth.Degraded, ServerHealth.AiHealth(true, ["bge-m3"], true));
        Assert.Equal(ToolHealth.Degraded, ServerHealth.AiHealth(true, [], scheduledTaskPresent: false));
        Assert.Equal(ToolHealth.Ok, ServerHealth.AiHealth(true, null, true));
    }

    [Fact]
    public void MissingModelsMatchTagsExactlyAndFamiliesByName()
    {
        const string tags = """{"models":[{"name":"qwen3:8b"},{"name":"bge-m3:567m"},{"name":"qwen2.5vl:3b"}]}""";

        // With this tag list only qwen2.5vl:7b is reported missing. An expected name that carries
        // a tag needs that exact tag, so qwen2.5vl:3b does not satisfy it.
        Assert.Equal(["qwen2.5vl:7b"], ServerHealth.MissingModels(tags, ServerHealth.ExpectedModels));
        // An answer without a models array, or text that is not JSON, gives null instead of a
        // list, so callers can tell an unreadable answer from one where nothing is missing.
        Assert.Null(ServerHealth.MissingModels("""{"error":"busy"}""", ServerHealth.ExpectedModels));
        Assert.Null(ServerHealth.MissingModels("not json", ServerHealth.ExpectedModels));
    }

    [Fact]
    public void AlertsAreRaisedOnChangesOnly()
    {
        var tools = new[] { Report("SQL Server", ToolHealth.Down), Report("AI", ToolHealth.Degraded) };

        // A first reading (previous null) that is Ok raises no alert, and neither does an
        // unchanged verdict. A first reading that is Down alerts and names the tool that is Down.
        Assert.Null(ServerHealth.AlertFor(null, ToolHealth.Ok, tools));
        Assert.Null(ServerHealth.AlertFor(ToolHealth.Down, ToolHealth.Down, tools));
        Assert.Equal(Loc.F("AlertOneDown", "SQL Server"), ServerHealth.AlertFor(null, ToolHealth.Down, tools));
        // The degraded alert names the tool whose own health is Degraded, not the Down one, even
        // though both reports are in the list.
        Assert.Equal(Loc.F("AlertDegradedNamed", "AI"), ServerHealth.AlertFor(ToolHealth.Ok, ToolHealth.Degraded, tools));
        Assert.Equal(Loc.T("AlertRecovered"), ServerHealth.AlertFor(ToolHealth.Down, ToolHealth.Ok, tools));
    }
}

public sealed class AppSettingsOverlayTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own new temporary folder, and Dispose removes it with its
    /// contents, so base and overlay files are not carried between tests.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("cytavex-install-").FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public void TheOverlayWinsKeyByKeyAndAnEmptyValueFallsThrough()
    {
        File.WriteAllText(AppSettingsOverlay.BasePathIn(_folder),
            """{"Ai":{"LocalBaseUrl":"http://base","Model":"base-model"},"Db":{"Name":"base"}}""");
        // The overlay sets Model to an empty string, which Read treats as unset, so it falls back
        // to the base value.
        File.WriteAllText(AppSettingsOverlay.OverlayPathIn(_folder), """{"Ai":{"LocalBaseUrl":"http://office","Model":""}}""");

        Assert.Equal("http://office", AppSettingsOverlay.Read(_folder, "Ai", "LocalBaseUrl"));
        Assert.Equal("base-model", AppSettingsOverlay.Read(_folder, "Ai", "Model"));
        Assert.Equal("base", AppSettingsOverlay.Read(_folder, "Db", "Name"));
        // A key found in neither file gives null.
        Assert.Null(AppSettingsOverlay.Read(_folder, "Db", "Missing"));
    }

    [Fact]
    public void WritingKeepsTheOtherKeysAndLeavesTheBaseFileAlone()
    {
        const string baseFile = """{"Ai":{"LocalBaseUrl":"http://base"}}""";
        File.WriteAllText(AppSettingsOverlay.BasePathIn(_folder), baseFile);
        // Here the overlay's Db section is a plain string, not an object. Writing Db:Name must
        // replace it with an object that holds the new key, and it must not disturb the Ai
        // section.
        File.WriteAllText(AppSettingsOverlay.OverlayPathIn(_folder), """{"Ai":{"Model":"m"},"Db":"not an object"}""");

        AppSettingsOverlay.Write(_folder, "Ai", "LocalBaseUrl", "http://office");
        AppSettingsOverlay.Write(_folder, "Db", "Name", "office");

        Assert.Equal("m", AppSettingsOverlay.Read(_folder, "Ai", "Model"));
        Assert.Equal("http://office", AppSettingsOverlay.Read(_folder, "Ai", "LocalBaseUrl"));
        Assert.Equal("office", AppSettingsOverlay.Read(_folder, "Db", "Name"));
        // The base file's text is compared exactly, which shows that both writes went to the
        // overlay and left the base file unchanged.
        Assert.Equal(baseFile, File.ReadAllText(AppSettingsOverlay.BasePathIn(_folder)));
    }
}
