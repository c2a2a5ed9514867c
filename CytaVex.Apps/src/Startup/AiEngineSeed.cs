using CytaVex.Apps.MVVM.Models;

namespace CytaVex.Apps.Startup;

/// <summary>
/// Seeds the local AI engine base URL from configuration — the packaged default (shipped in
/// <c>appsettings.json</c>) or a test endpoint injected via <c>appsettings.local.json</c> /
/// environment — without overwriting anything the user has already customised. Pure so the rule is
/// testable without touching the settings service.
/// </summary>
public static class AiEngineSeed
{
    /// <summary>
    /// Applies the configured local AI engine base URL to <paramref name="settings"/> when the user
    /// has not set one, returning whether the settings should be saved. Never clobbers a customised
    /// URL, and a blank configured value is ignored.
    /// </summary>
    public static bool Apply(AppSettings settings, string? configuredBaseUrl)
    {
        // A null, empty or whitespace configured value changes nothing, so the settings are not
        // saved.
        if (string.IsNullOrWhiteSpace(configuredBaseUrl))
            return false;

        // A URL the user already set wins, even when configuration supplies a different one.
        if (!string.IsNullOrWhiteSpace(settings.AiLocalBaseUrl))
            return false;

        // Trimmed so surrounding whitespace from a config file or environment variable is not
        // persisted.
        settings.AiLocalBaseUrl = configuredBaseUrl.Trim();
        return true;
    }
}
