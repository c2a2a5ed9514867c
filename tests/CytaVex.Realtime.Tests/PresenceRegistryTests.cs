/*
 * Unit tests of PresenceRegistry's bookkeeping: announcing, setting a screen, re-announcing,
 * removal, and keeping rosters separate per company, all driven by connection ids.
 */
using CytaVex.Realtime.Hub;

namespace CytaVex.Realtime.Tests;

public class PresenceRegistryTests
{
    private static readonly Guid CompanyA = Guid.NewGuid();
    private static readonly Guid CompanyB = Guid.NewGuid();

    [Fact]
    public void The_roster_follows_join_screen_change_and_leave_per_company()
    {
        var registry = new PresenceRegistry();
        registry.Viewing("c0", "pipeline");          // before Announce: leaves no trace
        registry.Announce("c1", CompanyA, 1, "zoé");
        registry.Announce("c2", CompanyA, 2, "Albert");
        registry.Announce("c3", CompanyB, 3, "Other");
        registry.Viewing("c1", "pipeline");

        var roster = registry.RosterOf(CompanyA);
        // The expected order is Albert before zoé. Connection c3 belongs to company B, so it is
        // absent from this roster.
        Assert.Equal(new[] { "Albert", "zoé" }, roster.Select(p => p.UserName));
        Assert.Equal("pipeline", roster.Single(p => p.ConnectionId == "c1").Screen);
        Assert.Null(registry.CompanyOf("c0"));

        registry.Announce("c1", CompanyA, 1, "zoé");  // announcing again resets the screen
        Assert.Null(registry.RosterOf(CompanyA).Single(p => p.ConnectionId == "c1").Screen);

        Assert.Equal(CompanyA, registry.Remove("c2"));
        // Removing c2 the first time returns its company. Removing it again returns null, and the
        // other rosters are left unchanged.
        Assert.Null(registry.Remove("c2"));
        Assert.Equal(new[] { "zoé" }, registry.RosterOf(CompanyA).Select(p => p.UserName));
        Assert.Equal(new[] { "Other" }, registry.RosterOf(CompanyB).Select(p => p.UserName));
    }
}
