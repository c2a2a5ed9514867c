/*
 * Starts the Avalonia desktop app: loads its XAML, sets a shared format writer, then opens an
 * initial window bound to its view model as the main window.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using CytaVex.Apps.ViewModels;
using CytaVex.Apps.Views;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Modularity;

namespace CytaVex.Apps
{
    public partial class App : Avalonia.Application
    {
        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
            // Set during Initialize, which runs before OnFrameworkInitializationCompleted creates
            // any view model.
            AiToolFormat.Writer = Money.Exact;
        }

        public override void OnFrameworkInitializationCompleted()
        {
            // On any other lifetime no window opens and the base method is not called.
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                var initialWindowViewModel = new InitialWindowViewModel(false);
                var initialWindow = new InitialWindow { DataContext = initialWindowViewModel };
                desktop.MainWindow = initialWindow;
                initialWindow.Show();
                base.OnFrameworkInitializationCompleted();
            }
        }
    }
}
