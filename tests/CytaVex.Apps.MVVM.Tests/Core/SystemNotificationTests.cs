using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Notifications;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Services.Data;

namespace CytaVex.Apps.MVVM.Tests.Core;

/// <summary>The desktop notices shown in the corner of the main window.</summary>
public class SystemNotificationTests
{
    [AvaloniaFact]
    public void The_first_notice_on_a_main_window_is_shown()
    {
        var window = new Window { Width = 800, Height = 600 };
        // The headless application has no desktop lifetime, and takes none once started: the
        // program's own one is put in its place.
        typeof(Application).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Single(field => field.FieldType == typeof(IApplicationLifetime))
            .SetValue(Application.Current, new ClassicDesktopStyleApplicationLifetime { MainWindow = window });
        window.Show();

        SystemNotificationService.Instance.Notify("Réponse prête", "first");
        SystemNotificationService.Instance.Notify("Réponse prête", "second");
        Dispatcher.UIThread.RunJobs();

        var shown = window.GetVisualDescendants().OfType<NotificationCard>()
            .Select(card => ((INotification)card.Content!).Message).ToList();
        Assert.Equal(["first", "second"], shown);
    }
}
