using Serilog;
using Serilog.Core;

namespace CytaVex.Apps.MVVM.Services.Logging;

/// <summary>
/// The application's log: Serilog writing one file a day under the user's application data
/// folder. Until <see cref="Initialize"/> runs, entries go nowhere.
/// </summary>
public static class AppLog
{
    private static ILogger _logger = Serilog.Core.Logger.None;

    public static string LogDirectory { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CytaVex", "Logs");

    public static ILogger Logger => _logger;

    /// <summary>
    /// Opens the log file; calling it again keeps the first logger.
    /// </summary>
    public static void Initialize()
    {
        if (_logger != Serilog.Core.Logger.None) return;
        Directory.CreateDirectory(LogDirectory);
        _logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .WriteTo.File(Path.Combine(LogDirectory, "cytavex-.log"), rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 31, shared: true)
            .CreateLogger();
        Log.Logger = _logger;
    }

    public static ILogger ForContext<T>() => _logger.ForContext<T>();

    public static void Information(string messageTemplate, params object[] propertyValues) =>
        _logger.Information(messageTemplate, propertyValues);

    public static void Warning(string messageTemplate, params object[] propertyValues) =>
        _logger.Warning(messageTemplate, propertyValues);

    public static void Warning(Exception exception, string messageTemplate, params object[] propertyValues) =>
        _logger.Warning(exception, messageTemplate, propertyValues);

    public static void Error(string messageTemplate, params object[] propertyValues) =>
        _logger.Error(messageTemplate, propertyValues);

    public static void Error(Exception exception, string messageTemplate, params object[] propertyValues) =>
        _logger.Error(exception, messageTemplate, propertyValues);
}
