/*
 * Round-trips AppSettingsManager through a settings file in a fresh temporary folder: one manager
 * saves, and a second built on the same path reads. Reading happens in the constructor, and a
 * missing or malformed file yields default settings rather than an exception.
 */
using CytaVex.Apps.MVVM.Services.Data;

namespace CytaVex.Apps.MVVM.Tests.Core;

/// <summary>
/// The user's settings are written to their file and read back by the next start.
/// </summary>
public sealed class AppSettingsManagerTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own folder name, and xUnit disposes each instance after its
    /// test, so files never carry over between tests.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "cytavex-settings-" + Guid.NewGuid().ToString("N"));

    private string FilePath => Path.Combine(_folder, "settings.json");

    [Fact]
    public async Task Saved_settings_are_read_back_by_a_new_manager()
    {
        var companyId = Guid.NewGuid();
        var first = new AppSettingsManager(FilePath);
        first.Settings.Language = "fr";
        first.Settings.RememberMe = true;
        first.Settings.DefaultCompanyId = companyId;
        first.Settings.SidebarCollapsedCategories.Add("Sales");
        first.Settings.CreditRemindersLastRun = new DateTime(2026, 3, 1, 8, 30, 0);
        // The folder does not exist yet, so SaveSettings creates it along with the file.
        await first.SaveSettings();

        var second = new AppSettingsManager(FilePath);

        Assert.Equal("fr", second.Settings.Language);
        Assert.True(second.Settings.RememberMe);
        Assert.Equal(companyId, second.Settings.DefaultCompanyId);
        Assert.Equal(["Sales"], second.Settings.SidebarCollapsedCategories);
        Assert.Equal(new DateTime(2026, 3, 1, 8, 30, 0), second.Settings.CreditRemindersLastRun);
    }

    [Fact]
    public void A_missing_or_unreadable_file_gives_the_defaults()
    {
        // With no folder or file yet, the defaults apply, such as 7 reminder days.
        Assert.Equal(7, new AppSettingsManager(FilePath).Settings.ChequePortfolioReminderDays);

        Directory.CreateDirectory(_folder);
        // Invalid JSON also gives the defaults: no username and an agenda starting at 8.
        File.WriteAllText(FilePath, "{ not json");
        var settings = new AppSettingsManager(FilePath).Settings;

        Assert.Null(settings.Username);
        Assert.Equal(8, settings.AgendaDayStartHour);
    }

    public void Dispose()
    {
        // Removes the folder and its contents only if a test created it.
        if (Directory.Exists(_folder)) Directory.Delete(_folder, recursive: true);
    }
}
