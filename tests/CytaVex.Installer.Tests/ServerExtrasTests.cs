/*
 * Checks the status lines that ServerExtras builds for backup age, free disk, update offer, loaded
 * models and support code. Each builder takes plain input: dates, byte counts, version strings,
 * feed XML, JSON text or program output. It returns text from Loc, a ToolHealth level where one
 * applies, or null when nothing can be read.
 */
using CytaVex.Installer.Core;

namespace CytaVex.Installer.Tests;

public sealed class ServerExtrasTests
{
    /// <summary>
    /// A fixed clock keeps the day counts independent of when the tests run.
    /// </summary>
    private static readonly DateTime Now = new(2026, 12, 13, 9, 30, 0);

    [Fact]
    public void TheBackupLineCountsCalendarDaysAndWarnsPastYesterday()
    {
        // 23:50 the evening before is one calendar day back, so it reads as yesterday and Ok even
        // though under ten hours have passed.
        var lastNight = ServerExtras.Backup(new DateTime(2026, 12, 12, 23, 50, 0), Now);
        Assert.Equal(Loc.T("BackupYesterday"), lastNight.Detail);
        Assert.Equal(ToolHealth.Ok, lastNight.Health);

        Assert.Equal(Loc.T("BackupToday"), ServerExtras.Backup(Now.Date, Now).Detail);

        // December 10 is three calendar days before December 13, which is reported as days ago and
        // Degraded.
        var old = ServerExtras.Backup(new DateTime(2026, 12, 10, 23, 0, 0), Now);
        Assert.Equal(Loc.F("BackupDaysAgo", 3), old.Detail);
        Assert.Equal(ToolHealth.Degraded, old.Health);

        var none = ServerExtras.Backup(null, Now);
        Assert.Equal(Loc.T("BackupNone"), none.Detail);
        Assert.Equal(ToolHealth.Degraded, none.Health);
    }

    [Fact]
    public void TheDiskLineWarnsBelowATenthFree()
    {
        const long gb = 1024L * 1024 * 1024;

        // 50 GB free of 200 is a quarter, so Ok, shown with one decimal in Loc.Culture; 19 of 200
        // is 9.5%, under a tenth, so Degraded.
        var roomy = ServerExtras.Disk("C:", 50 * gb, 200 * gb);
        Assert.Equal(ToolHealth.Ok, roomy.Health);
        Assert.Equal(Loc.F("DiskFree", "C:", Loc.F("Gigabytes", 50.0.ToString("0.0", Loc.Culture))), roomy.Detail);

        Assert.Equal(ToolHealth.Degraded, ServerExtras.Disk("C:", 19 * gb, 200 * gb).Health);
    }

    [Fact]
    public void AnUpdateIsOfferedOnlyWhenTheFeedIsNewerThanWhatIsInstalled()
    {
        Assert.Equal(Loc.F("UpdateAvailable", "2.4.0"), ServerExtras.UpdateLabel("2.3.9", "2.4.0"));
        // Build metadata after "+" and a leading "v" are ignored. 2.10 ranks above 2.9.1 by
        // number, not as text, and the label shows 2.10 without the "v".
        Assert.Equal(Loc.F("UpdateAvailable", "2.10"), ServerExtras.UpdateLabel("2.9.1+abc", "v2.10"));
        Assert.Null(ServerExtras.UpdateLabel("2.4.0", "2.4.0"));
        Assert.Null(ServerExtras.UpdateLabel("2.5.0", "2.4.0"));
        Assert.Null(ServerExtras.UpdateLabel(null, "2.4.0"));
        Assert.Null(ServerExtras.UpdateLabel("2.4.0", null));
    }

    [Fact]
    public void TheNewestFeedItemIsTheRelease()
    {
        const string appcast = """
            <rss version="2.0" xmlns:sparkle="http://www.andymatuschak.org/xml-namespaces/sparkle">
              <channel>
                <item><title>2.10</title><link>https://updates.test/2.10</link>
                  <enclosure url="https://updates.test/2.10.msi" sparkle:version="2.10.0" /></item>
                <item><title>2.9</title>
                  <enclosure url="https://updates.test/2.9.msi" sparkle:version="2.9.3" /></item>
                <item><title>broken</title><enclosure url="https://updates.test/x.msi" /></item>
              </channel>
            </rss>
            """;

        // 2.10.0 is both the first item and the highest version. The version comes from
        // sparkle:version on the enclosure and the URL from the item's link, not the download.
        var release = ServerExtras.LatestRelease(appcast);

        Assert.Equal("2.10.0", release.Version);
        Assert.Equal("https://updates.test/2.10", release.Url);
        Assert.Null(ServerExtras.LatestRelease("<rss><channel/></rss>"));
        Assert.Null(ServerExtras.LatestRelease("not xml"));
    }

    [Fact]
    public void TheModelsInMemoryAreNamedOrSaidToBeNone()
    {
        // Model names are joined with ", ", and an empty list has its own message; JSON without
        // models, or text that is not JSON, gives null.
        Assert.Equal(Loc.F("ModelsLoaded", "qwen3:8b, bge-m3:latest"),
            ServerExtras.ModelsLabel("""{"models":[{"name":"qwen3:8b"},{"name":"bge-m3:latest"}]}"""));
        Assert.Equal(Loc.T("ModelsNoneLoaded"), ServerExtras.ModelsLabel("""{"models":[]}"""));
        Assert.Null(ServerExtras.ModelsLabel("""{"error":"x"}"""));
        Assert.Null(ServerExtras.ModelsLabel("garbled"));
    }

    [Fact]
    public void TheSupportCodeIsTheIdAnyDeskPrints()
    {
        // The id is the run of digits in the output, with any label or line break around it
        // dropped; a lone 0 or no output gives null.
        Assert.Equal("123456789", ServerExtras.AnyDeskId("123456789\r\n"));
        Assert.Equal("1234567890", ServerExtras.AnyDeskId("ID: 1234567890"));
        Assert.Null(ServerExtras.AnyDeskId("0\r\n"));
        Assert.Null(ServerExtras.AnyDeskId(null));
    }
}
