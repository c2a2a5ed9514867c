/*
 * Splash screen control that lets a pointer press drag the application's main desktop window,
 * looking the window up on the first press and reusing it afterward.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Markup.Xaml;

namespace cytaVex.apps.Views.SplashScreen;

public partial class SplashScreenPage : UserControl
{
    /// <summary>
    /// Null until the first press; afterwards it holds the cached main window.
    /// </summary>
    private Window? _initialWindow;

    public SplashScreenPage()
    {
        InitializeComponent();
    }
    
    private void SetInitialWindow()
    {
        if (Avalonia.Application.Current?.ApplicationLifetime is
            IClassicDesktopStyleApplicationLifetime lifetime)
        {
            _initialWindow = lifetime.MainWindow;
        }
        else
        {
            // Any lifetime other than classic desktop has no main window to move, so the press
            // raises instead.
            throw new Exception("Not able to get parent window");
        }
    }
    
    private void MoveWindow(object? sender, PointerPressedEventArgs e)
    {
        // Begin dragging the window
        if (_initialWindow is null) SetInitialWindow();
        _initialWindow!.BeginMoveDrag(e);
    }
}
