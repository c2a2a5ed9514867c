using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Apps.Services;

/// <summary>
/// The automatic database backup (Settings, Database tab: <c>AutoBackupEnabled</c>, every
/// <c>AutoBackupEveryDays</c> days), started after each sign-in. It backs up when the server can
/// write a backup to disk and its last one is older than the interval; a failure is logged and
/// leaves the session alone.
/// </summary>
public static class AutoBackupScheduler
{
    private static int _running;

    public static void Start() => _ = Task.Run(() => RunIfDueAsync(DateTime.Now));

    /// <returns>The backup file written, or null when none was due or it failed.</returns>
    public static async Task<string?> RunIfDueAsync(DateTime now)
    {
        var settings = AppSettingsManager.Instance.Settings;
        if (!settings.AutoBackupEnabled) return null;
        if (Interlocked.Exchange(ref _running, 1) == 1) return null;
        try
        {
            using var scope = ApplicationServiceProvider.CreateScope();
            if (!await scope.ServiceProvider.GetRequiredService<IDatabaseCapabilities>().SupportsBackupToDiskAsync())
                return null;

            var backups = scope.ServiceProvider.GetRequiredService<IDatabaseBackupService>();
            var history = await backups.GetBackupHistoryAsync();
            var last = history.Count == 0 ? (DateTime?)null : history.Max(backup => backup.FinishedAt);
            if (last is { } lastBackup && now - lastBackup < TimeSpan.FromDays(Math.Max(1, settings.AutoBackupEveryDays)))
                return null;

            var path = await backups.BackupAsync();
            AppLog.Information("Automatic backup written to {BackupPath}", path);
            return path;
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Automatic backup failed");
            return null;
        }
        finally
        {
            Interlocked.Exchange(ref _running, 0);
        }
    }
}
