namespace CytaVex.Notifications;

/// <summary>
/// Les alertes de la cloche déjà lues.
/// </summary>
public interface IShellNotificationReadService
{
    /// <summary>Les clés déjà lues parmi <paramref name="currentKeys"/>.</summary>
    Task<HashSet<string>> GetReadAsync(IReadOnlyCollection<string> currentKeys);

    /// <summary>
    /// Marks one alert as read. For a whole list, MarkAllReadAsync does it in a single call.
    /// </summary>
    Task MarkReadAsync(string key);

    /// <summary>Toutes les clés d'un coup, plutôt qu'un appel par alerte.</summary>
    Task MarkAllReadAsync(IReadOnlyCollection<string> keys);
}
