using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Modularity;

/// <summary>
/// Modul-Fassade für Glocken-Benachrichtigungen — gelesene Einträge bleiben in der Liste, abgedimmt.
/// </summary>
public interface IShellNotificationProvider
{
    /// <summary>Liefert die aktuellen Glocken-Einträge.</summary>
    Task<IReadOnlyList<ShellNotification>> GetNotificationsAsync();
}
