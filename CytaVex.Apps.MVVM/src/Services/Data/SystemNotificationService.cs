using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Notifications;
using Avalonia.Threading;

namespace CytaVex.Apps.MVVM.Services.Data;

/// <summary>
/// Short notices shown in the corner of the main window, e.g. when a reminder falls due or an
/// answer arrives while its screen is closed. Without a main window the notice is dropped.
/// </summary>
public class SystemNotificationService
{
    private WindowNotificationManager _manager;
    private Window _host;

    public static SystemNotificationService Instance { get; } = new();

    public void Notify(string title, string message)
    {
        Dispatcher.UIThread.Post(() =>
        {
            var mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            if (mainWindow is null) return;

            // The main window changes at sign-in and sign-out, so the manager follows it.
            if (!ReferenceEquals(_host, mainWindow))
            {
                _host = mainWindow;
                _manager = new WindowNotificationManager(TopLevel.GetTopLevel(mainWindow))
                {
                    Position = NotificationPosition.BottomRight,
                    MaxItems = 3
                };
                // The manager takes its list of notices from its template, which the next layout
                // pass would apply: applied now, the first notice is not dropped.
                _manager.ApplyTemplate();
            }

            _manager.Show(new Notification(title, message, NotificationType.Information, TimeSpan.FromSeconds(8)));
        });
    }
}
