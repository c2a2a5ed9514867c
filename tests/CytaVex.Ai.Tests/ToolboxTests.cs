/*
 * Checks AiToolbox's permission test, applied on every CallAsync, and its cap on returned rows.
 * Also checks AiToolRoute, which declares the unrouted tools plus an open-domain tool and adds a
 * domain's tools only once that domain is opened.
 */
using CytaVex.Modularity;

namespace CytaVex.Ai.Tests;

/// <summary>What the assistant may call: the permission fence at every call, and the route into bureaux.</summary>
public class ToolboxTests
{
    static readonly AiToolDomain Purchases = new("achats", "factures et échéances");
    static readonly AiToolDomain Payroll = new("paie", "salaires");

    static AiToolbox Toolbox()
    {
        // Every permission except Paie.Voir passes, so the paie tools are registered but
        // unreachable.
        var toolbox = new AiToolbox(permission => permission != "Paie.Voir");
        toolbox.Register(Tool.Of("echeances", "Achats.Voir", "F-1 · 1000 DA"), Purchases);
        toolbox.Register(Tool.Of("salaires", "Paie.Voir", "secret"), Payroll);
        // Registered with no domain and no permission, so the route declares it from the start.
        toolbox.Register(Tool.Of("recherche_fiches", null, "fiche"));
        return toolbox;
    }

    [Fact]
    public async Task A_call_is_refused_when_the_user_lacks_the_permission_or_the_tool_is_unknown()
    {
        var toolbox = Toolbox();

        // Upper case still finds salaires, so the call is refused on permission rather than as an
        // unknown tool.
        var forbidden = await toolbox.CallAsync("SALAIRES", new Dictionary<string, string>());
        var unknown = await toolbox.CallAsync("inventé", new Dictionary<string, string>());
        var allowed = await toolbox.CallAsync("echeances", new Dictionary<string, string>());

        Assert.Equal("hors de votre périmètre", forbidden.Refusal);
        Assert.True(unknown.IsRefused);
        Assert.Equal(["F-1 · 1000 DA"], allowed.Rows);
    }

    [Fact]
    public async Task An_answer_longer_than_the_cap_is_cut_and_marked()
    {
        var toolbox = new AiToolbox(_ => true);
        // 350 rows against the MaxRows cap: the result keeps exactly MaxRows of them and sets
        // Truncated.
        toolbox.Register(Tool.Of("tout", null, Enumerable.Range(0, 350).Select(i => i.ToString()).ToArray()));

        var result = await toolbox.CallAsync("tout", new Dictionary<string, string>());

        Assert.Equal(AiToolbox.MaxRows, result.Rows.Count);
        Assert.True(result.Truncated);
    }

    [Fact]
    public void The_route_opens_only_a_reachable_bureau_however_the_model_spells_it()
    {
        var route = new AiToolRoute(Toolbox());

        // paie is left out of Domains because none of its tools is permitted.
        Assert.Equal(["achats"], Toolbox().Domains.Select(domain => domain.Name));
        Assert.Equal(["recherche_fiches", AiToolRoute.OpenDomain], route.Declared.Select(tool => tool.Name));

        var payroll = route.Open(new Dictionary<string, string> { ["parametres"] = "paie" });
        // Spaces, letter case and the accent are ignored, so " Achàts " still opens achats.
        var purchases = route.Open(new Dictionary<string, string> { ["parametres"] = " Achàts " });

        Assert.True(payroll.IsRefused);
        Assert.Equal("achats", route.Current);
        Assert.False(purchases.IsRefused);
        // Opening achats adds its echeances tool to the declared list.
        Assert.Contains("echeances", route.Declared.Select(tool => tool.Name));
    }
}
