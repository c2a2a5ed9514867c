using System;

namespace CytaVex.Notifications;

/// <summary>
/// A user dismissed the shell notification Key at ReadAt.
/// </summary>
public class ShellNotificationRead
{
    public Guid Id { get; set; }
    public long UserId { get; set; }
    public string Key { get; set; }
    public DateTime ReadAt { get; set; }
}
