namespace CytaVex.Infrastructure;

/// <summary>
/// Holds an exclusive handle on a lock file to keep a second copy of the application from running
/// at the same time. The handle stays open until Release, so the lock lasts for the process's
/// lifetime unless released earlier.
/// </summary>
public static class SingleInstanceGuard
{
    private static FileStream? _lock;

    public static bool TryAcquire(string? lockDirectory = null)
    {
        // A second call in the same process succeeds without reopening the file.
        if (_lock is not null)
        {
            return true;
        }

        try
        {
            var directory = lockDirectory ?? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "CytaVex");

            Directory.CreateDirectory(directory);

            // FileShare.None makes another process's open fail with an IOException while this
            // handle is held.
            _lock = new FileStream(Path.Combine(directory, ".instance-lock"),
                FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);

            return true;
        }
        catch (IOException)
        {
            return false;
        }
        catch (Exception)
        {
            // Any non-IO failure, such as a permission error, lets startup proceed as if the lock
            // were held.
            return true;
        }
    }

    public static void Release()
    {
        _lock?.Dispose();

        _lock = null;
    }
}
