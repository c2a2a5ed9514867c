using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace cytaVex.apps.Views.Authorization;

public class LicensingPage : UserControl
{
    private Window _initialWindow;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.2.3.0")]
    internal TextBox NameEntry;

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
        
        _initialWindow!.BeginMoveDrag(e);
    }

    [ExcludeFromCodeCoverage]
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.2.3.0")]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }

        NameEntry = this.FindControl<TextBox>("NameEntry");
    }
}
