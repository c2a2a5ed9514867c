using CytaVex.Apps.MVVM.Services.Logging;

namespace CytaVex.Apps.Services;

/// <summary>
/// Records a failure nobody caught: in the application log, and as a crash file of its own beside
/// the logs, so the cause can be sent to support.
/// </summary>
public static class CrashReporter
{
    /// <returns>The crash file written, or null when it could not be.</returns>
    public static string? Report(Exception exception, string source, bool isTerminating)
    {
        AppLog.Error(exception, "Unhandled exception in {Source} (terminating: {IsTerminating})", source, isTerminating);
        try
        {
            Directory.CreateDirectory(AppLog.LogDirectory);
            var path = Path.Combine(AppLog.LogDirectory, $"crash_{DateTime.Now:yyyyMMdd_HHmmss_fff}.log");
            File.WriteAllText(path,
                $"[{DateTime.Now}] Source: {source}, terminating: {isTerminating}\n{exception}\n");
            return path;
        }
        catch (Exception)
        {
            // The report must never become a second failure.
            return null;
        }
    }
}
