/*
 * Lets this login view close, minimize and drag the desktop app's main window from its own event
 * handlers. Each handler looks up the window on first use, caches it and does nothing when no main
 * window is found.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using System.Reactive;

namespace CytaVex.Apps.Views.Authorization;

public partial class LoginPage : UserControl
{
    private Window? _initialWindow;
    public LoginPage()
    {
        InitializeComponent();
    }

    private void SetInitialWindow()
    {
        // Under any lifetime other than classic desktop the field stays null, so the handlers do
        // nothing.
        if (Application.Current!.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime mainWindow)
        {
            _initialWindow = mainWindow.MainWindow;
        }
    }

    private void CloseWindow(object sender, RoutedEventArgs e)
    {
        if (_initialWindow == null)
        {
            SetInitialWindow();
        }
        _initialWindow?.Close();
    }

    private void MinimizeWindow(object sender, RoutedEventArgs e)
    {
        if (_initialWindow == null)
        {
            SetInitialWindow();
        }

        // Already-minimized windows are left untouched.
        if (_initialWindow != null && _initialWindow.WindowState != WindowState.Minimized)
        {
            _initialWindow.WindowState = WindowState.Minimized;
        }
    }


    private void MoveWindow(object sender, PointerPressedEventArgs e)
    {
        if (_initialWindow == null)
        {
            SetInitialWindow();
        }
        // The drag is started from the pressing pointer's event arguments.
        _initialWindow?.BeginMoveDrag(e);
    }
}
