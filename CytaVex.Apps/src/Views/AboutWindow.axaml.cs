/*
 * Code-behind for an about window whose handlers let a pointer press drag the window, a button
 * close it, and another open a web page.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System;

namespace CytaVex.Apps.Views;

public partial class AboutWindow : Window
{
    public AboutWindow()
    {
        InitializeComponent();
    }

    private void MoveWindow(object? sender, PointerPressedEventArgs e)
    {
        // Hands the pressed pointer to the platform so the window follows it until release.
        BeginMoveDrag(e);
    }

    private void CloseWindow(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    private void OpenWebsite(object? sender, RoutedEventArgs e)
    {
        // The launch task is discarded, so the handler returns without waiting.
        _ = Launcher.LaunchUriAsync(new Uri("https://www.product-site.example"));
    }
}
