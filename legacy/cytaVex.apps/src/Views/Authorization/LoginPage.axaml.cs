/*
 * Gives the login view its own title-bar actions: closing, minimizing and dragging the
 * application's main window. Each handler looks up the desktop lifetime's main window on first use
 * and caches it in a shared field.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Controls.Primitives;
using System;
using Avalonia.ReactiveUI;
using cytaVex.apps.MVVM.ViewModels;

namespace cytaVex.apps.Views.Authorization;

public partial class LoginPage : UserControl
{
    /// <summary>
    /// Cached main window; stays null until the first handler call.
    /// </summary>
    private Window? _initialWindow;

    public LoginPage()
    {
        InitializeComponent();
    }
    private void SetInitialWindow()
    {
        // Only a classic desktop lifetime exposes a main window, so any other lifetime throws.
        if (Avalonia.Application.Current.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifeTime)
        {
            _initialWindow = lifeTime.MainWindow;
        }
        else
        {
            throw new Exception("Not able to get parent window");
        }
    }

    private void CloseWindow(object sender, RoutedEventArgs e)
    {
        if (_initialWindow is null)
        {
            SetInitialWindow();
        }
        _initialWindow!.Close();

    }

    private void MinimizeWindow(object sender, RoutedEventArgs e)
    {
        if (_initialWindow is null)
        {
            SetInitialWindow();
        }

        if (_initialWindow!.WindowState != WindowState.Minimized)
        {
            _initialWindow.WindowState = WindowState.Minimized;
        }
    }

    private void MoveWindow(object sender, PointerPressedEventArgs e)
    {
        if (_initialWindow is null)
        {
            SetInitialWindow();
        }

        // Starts a window move drag from this pointer press, so it needs the press event's
        // arguments.
        _initialWindow!.BeginMoveDrag(e);
    }
}
