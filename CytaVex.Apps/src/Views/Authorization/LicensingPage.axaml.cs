/*
 * Code-behind for a page that draws its own window controls. The close, minimize and drag handlers
 * act on the desktop lifetime's main window, which is looked up on first use and cached in
 * _initialWindow. Under any lifetime that is not a classic desktop one, that lookup throws
 * instead.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace CytaVex.Apps.Views.Authorization;

public partial class LicensingPage : UserControl
{
    /// <summary>
    /// Null until one of the handlers first runs SetInitialWindow.
    /// </summary>
    private Window _initialWindow;

    public LicensingPage()
    {
        this.InitializeComponent();
    }

    private void SetInitialWindow()
    {
        if (Application.Current.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            _initialWindow = desktop.MainWindow!;

            return;
        }
        
        // Reached only when the application is not running under a classic desktop lifetime.
        throw new Exception("Not able to get parent window");
    }
    
    private void CloseWindow(object? sender, RoutedEventArgs e)
    {
        if (_initialWindow is null)
        {
            this.SetInitialWindow();
        }
        
        _initialWindow.Close();

    }

    private void MinimizeWindow(object? sender, RoutedEventArgs e)
    {
        if (_initialWindow is null)
        {
            this.SetInitialWindow();
        }
        
        // Minimizes only when the window is not already minimized.
        if (_initialWindow.WindowState != WindowState.Minimized)
        {
            _initialWindow!.WindowState = WindowState.Minimized;
        }
    }
    
    private void MoveWindow(object? sender, PointerPressedEventArgs e)
    {
        if (_initialWindow is null)
        {
            this.SetInitialWindow();
        }
        
        // Passing the pointer-pressed event starts a system move drag that lasts while the button
        // is held.
        _initialWindow!.BeginMoveDrag(e);
    }
}
