namespace CytaVex.Infrastructure;

/// <summary>
/// Broadcasts startup status messages to any subscriber, ignoring blank ones and exceptions thrown
/// by handlers so a listener cannot abort startup.
/// </summary>
public static class StartupProgress
{
    public static event Action<string>? Reported;

    public static void Report(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return;
        }

        try
        {
            // A throwing handler stops the remaining subscribers in the multicast chain for that
            // message.
            Reported?.Invoke(message);
        }
        catch (Exception)
        {
        }
    }
}

/// <summary>
/// Derives from InvalidOperationException, so handlers catching that type also catch a refusal.
/// </summary>
public class StartupRefusalException : InvalidOperationException
{
    public StartupRefusalException(string message)
        : base(message)
    {
    }

    public StartupRefusalException(string message, Exception inner)
        : base(message, inner)
    {
    }
}
