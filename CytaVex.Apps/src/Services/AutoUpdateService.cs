using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using CytaVex.Apps.MVVM.Services.Logging;
using Microsoft.Extensions.Configuration;

namespace CytaVex.Apps.Services;

/// <summary>What an on-demand update check did.</summary>
public enum AutoUpdateCheckOutcome
{
    /// <summary>A newer release was found and its installer handed to the system.</summary>
    Started,
    /// <summary>No update feed is set (<c>Updates:AppcastUrl</c>).</summary>
    NotConfigured,
    /// <summary>Another check is still running.</summary>
    AlreadyRunning,
    /// <summary>The feed could not be read.</summary>
    Failed,
    /// <summary>The feed offers nothing newer than this build.</summary>
    UpToDate,
}

/// <summary>
/// Checks the update feed (an appcast, <c>Updates:AppcastUrl</c>, the setting the server tray
/// reads too): at start quietly, and on demand from the account popup. A newer release's installer
/// is opened with the system, which runs it.
/// </summary>
public class AutoUpdateService
{
    private static readonly XNamespace Sparkle = "http://www.andymatuschak.org/xml-namespaces/sparkle";
    private readonly IConfiguration _configuration;
    private readonly HttpClient _http;
    private int _running;

    public AutoUpdateService(IConfiguration configuration) : this(configuration, new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
    {
    }

    public AutoUpdateService(IConfiguration configuration, HttpClient http)
    {
        _configuration = configuration;
        _http = http;
    }

    /// <summary>The version of this build, compared with the feed's.</summary>
    public Version CurrentVersion { get; init; } = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0);

    /// <summary>The quiet check at start: failures are logged, nothing is shown.</summary>
    public async Task CheckForUpdates()
    {
        var outcome = await CheckForUpdatesInteractive();
        AppLog.Information("Auto-update: {Outcome}", outcome);
    }

    public async Task<AutoUpdateCheckOutcome> CheckForUpdatesInteractive()
    {
        var feedUrl = _configuration["Updates:AppcastUrl"];
        if (string.IsNullOrWhiteSpace(feedUrl)) return AutoUpdateCheckOutcome.NotConfigured;
        if (Interlocked.Exchange(ref _running, 1) == 1) return AutoUpdateCheckOutcome.AlreadyRunning;
        try
        {
            var release = LatestRelease(await _http.GetStringAsync(feedUrl));
            if (release is null || release.Value.Version <= CurrentVersion) return AutoUpdateCheckOutcome.UpToDate;

            Process.Start(new ProcessStartInfo(release.Value.DownloadLink) { UseShellExecute = true });
            return AutoUpdateCheckOutcome.Started;
        }
        catch (Exception exception)
        {
            AppLog.Warning(exception, "Auto-update: the feed {Feed} could not be read", feedUrl);
            return AutoUpdateCheckOutcome.Failed;
        }
        finally
        {
            Interlocked.Exchange(ref _running, 0);
        }
    }

    /// <summary>The newest item of the feed that names a version and a download link.</summary>
    public static (Version Version, string DownloadLink)? LatestRelease(string appcastXml)
    {
        var releases = XDocument.Parse(appcastXml).Descendants("item")
            .Select(item => (Enclosure: item.Element("enclosure"), Item: item))
            .Select(x => (Version: ParseVersion((string)x.Enclosure?.Attribute(Sparkle + "version") ?? (string)x.Item.Element(Sparkle + "version")),
                Link: (string)x.Enclosure?.Attribute("url")))
            .Where(r => r.Version is not null && !string.IsNullOrWhiteSpace(r.Link))
            .OrderByDescending(r => r.Version)
            .ToList();
        return releases.Count == 0 ? null : (releases[0].Version!, releases[0].Link!);
    }

    private static Version? ParseVersion(string? text)
    {
        var match = Regex.Match((text ?? string.Empty).Trim(), @"^[vV]?(\d+(?:\.\d+){0,3})");
        if (!match.Success) return null;
        var digits = match.Groups[1].Value;
        return Version.TryParse(digits.Contains('.') ? digits : digits + ".0", out var version) ? version : null;
    }
}
