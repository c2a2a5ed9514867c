using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.Startup;
using CytaVex.Apps.ViewModels;
using CytaVex.Apps.Views;
using CytaVex.Infrastructure;

namespace CytaVex.Apps.Services;

/// <summary>
/// Opens the database connection dialog (the one the splash offers on a database fault) over the
/// main window, on the connection the application started with.
/// </summary>
public sealed class ConnectionSettingsLauncher : IConnectionSettingsLauncher
{
    private readonly IDatabaseSetupService _setup;

    public ConnectionSettingsLauncher(IDatabaseSetupService setup) => _setup = setup;

    public async Task<bool> OpenAsync()
    {
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime { MainWindow: { } owner })
            return false;

        var window = new DatabaseSetupWindow
        {
            DataContext = new DatabaseSetupViewModel(_setup, AppBootstrapper.CurrentConnectionString)
        };
        return await window.ShowDialog<bool?>(owner) == true;
    }
}
