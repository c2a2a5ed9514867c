namespace CytaVex.Ai;

/// <summary>
/// The tenant's own API key, kept on this workstation only, in the user's application data. It
/// is read where it is needed and never shown, logged or sent anywhere but to the provider.
/// </summary>
public sealed class AiSecretStore : IAiSecretStore
{
    readonly string _path = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CytaVex", "ai.key");

    public string? ApiKey => File.Exists(_path) && File.ReadAllText(_path).Trim() is { Length: > 0 } key ? key : null;

    public void Save(string apiKey)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, apiKey.Trim());
        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(_path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
    }

    public void Clear()
    {
        if (File.Exists(_path))
            File.Delete(_path);
    }
}
