using CytaVex.Apps.MVVM.Models;
using Newtonsoft.Json;

namespace CytaVex.Apps.MVVM.Services.Data;

/// <summary>
/// Reads and writes the current user's <see cref="AppSettings"/> in a JSON file under the user's
/// application data folder. The file is read on first access; a missing or unreadable file gives
/// the defaults.
/// </summary>
public class AppSettingsManager
{
    private static readonly Lazy<AppSettingsManager> LazyInstance = new(() => new AppSettingsManager(DefaultFilePath));
    private readonly SemaphoreSlim _writeLock = new(1, 1);
    private AppSettings _settings;

    public static AppSettingsManager Instance => LazyInstance.Value;

    public static string DefaultFilePath { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "CytaVex", "settings.json");

    public AppSettingsManager(string filePath)
    {
        FilePath = filePath;
    }

    public string FilePath { get; }

    public AppSettings Settings => _settings ??= Load();

    private AppSettings Load()
    {
        try
        {
            if (File.Exists(FilePath))
                return JsonConvert.DeserializeObject<AppSettings>(File.ReadAllText(FilePath)) ?? new AppSettings();
        }
        catch (Exception exception) when (exception is IOException or JsonException or UnauthorizedAccessException)
        {
            Logging.AppLog.Warning(exception, "Settings file {SettingsFile} could not be read; defaults are used", FilePath);
        }

        return new AppSettings();
    }

    /// <summary>
    /// Writes the settings as they are now. Writes are queued one after another, and each goes to
    /// a temporary file first so an interrupted write leaves the previous file whole.
    /// </summary>
    public async Task SaveSettings()
    {
        var json = JsonConvert.SerializeObject(Settings, Newtonsoft.Json.Formatting.Indented);
        // The lock is taken and released without the UI thread, so a write never waits on it.
        await _writeLock.WaitAsync().ConfigureAwait(false);
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            var temporary = FilePath + ".tmp";
            await File.WriteAllTextAsync(temporary, json).ConfigureAwait(false);
            File.Move(temporary, FilePath, overwrite: true);
        }
        finally
        {
            _writeLock.Release();
        }
    }
}
