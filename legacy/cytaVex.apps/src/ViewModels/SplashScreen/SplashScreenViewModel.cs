/*
 * Runs startup work on a background task. First it applies EF Core migrations using the "Default"
 * connection string from appsettings.json and environment variables, and sets the UI language.
 * Then it initializes the ABP bootstrapper and raises OnSplashDoneEvent on the UI thread. This
 * order matters, because listeners resolve services from the ABP container. If any step faults, a
 * continuation maps the inner exception type to a message, sets IsError, counts down thirty
 * seconds in ClosingErrorText, and then exits the process.
 */
using Abp;
using Abp.Dependency;
using cytaVex.EntityFrameworkCore;
using cytaVex.MultiTenancy;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using ReactiveUI;
using System.Runtime.InteropServices;
using Abp.Extensions;
using cytaVex.apps.MVVM.ViewModels;
using System.Runtime.Intrinsics.X86;
using ReactiveUI.Fody.Helpers;
using Avalonia.Threading;
using System;
using cytaVex.apps.MVVM.Services.Localization;

namespace cytaVex.apps.ViewModels.SplashScreen;

public class SplashScreenViewModel : ViewModelBase
{
    /// <summary>
    /// Set to true only by the failure continuation; the exit check tests it.
    /// </summary>
    [Reactive]
    public bool IsError { get; set; } = false;

    [Reactive]
    public string ErrorText { get; set; }

    [Reactive]
    public string ClosingErrorText { get; set; }

    /// <summary>
    /// Raised once, on the UI thread, after the bootstrapper has been initialized.
    /// </summary>
    public event EventHandler OnSplashDoneEvent;

    public SplashScreenViewModel()
    {
        // Task.Run unwraps the async lambda, so an exception from LoadApplicationData faults this
        // task, wrapped in an AggregateException.
        _ = Task.Run(async () =>
        {
            await LoadApplicationData();
        }).ContinueWith(task =>
        {
            // The continuation also runs on success, but acts only when the task is faulted.
            if (task.IsFaulted)
            {
                Dispatcher.UIThread.Post(() =>
                {
                    ErrorText = "An unknown error has occurred.";

                    if (task.Exception != null)
                    {
                        // Checks run in order and the first match wins. For example, a
                        // SqlException gives the database message, while an unlisted type keeps
                        // the generic message set above.
                        if (task.Exception.InnerException is SqlException)
                        {
                            ErrorText = "Unable to communicate with the database.";
                        }
                        else if (task.Exception.InnerException is TimeoutException)
                        {
                            ErrorText = "The operation timed out. Please try again later.";
                        }
                        else if (task.Exception.InnerException is InvalidOperationException)
                        {
                            ErrorText = "An invalid operation was attempted. Please check your configuration.";
                        }
                        else if (task.Exception.InnerException is UnauthorizedAccessException)
                        {
                            ErrorText = "Access denied. Ensure you have the proper permissions.";
                        }
                        else if (task.Exception.InnerException is System.IO.IOException)
                        {
                            ErrorText = "A file or network I/O error occurred. Please check your resources.";
                        }
                    }

                    IsError = true;
                });
                // Wait blocks the continuation thread for about thirty seconds. The text goes from
                // "Closing in 30 seconds..." down to "Closing in 1 seconds..." before the loop
                // ends.
                _ = Task.Run(async () =>
                {
                    int secondCountDown = 30;
                    while (secondCountDown > 0)
                    {
                        await Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            ClosingErrorText = $"Closing in {secondCountDown} seconds...";
                        });
                        await Task.Delay(1000);
                        secondCountDown--;
                    }
                }).Wait();

                if (IsError == true)
                {
                    // The process ends with exit code 0 even after a failure.
                    Environment.Exit(0);
                }
            }
        });
    }

    private async Task LoadApplicationData()
    {
        await EnsureDatabaseCreated();

        // Not disposed here: disposing the bootstrapper shuts the modules down, and the program
        // runs on them until it exits.
        var bootstrapper = AbpBootstrapper.Create<CytaVexAppsModule>();
        // The logging facility is added before Initialize so it is registered before the modules
        // start.
        bootstrapper.IocManager.IocContainer.AddFacility<Castle.Facilities.Logging.LoggingFacility>();
        bootstrapper.Initialize();
        // Raised through the dispatcher because the handlers set properties that are bound to the
        // UI.
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            SplashDoneEvent();
        });
    }

    private async static Task EnsureDatabaseCreated()
    {
        // Builds a separate Microsoft DI container used only to create the DbContext for
        // migration, apart from the ABP container built afterwards.
        var serviceCollection = new ServiceCollection();
        ConfigureServices(serviceCollection);
        ServiceProvider serviceProvider = serviceCollection.BuildServiceProvider();
        using IServiceScope scope = serviceProvider.CreateScope();
        cytaVexDbContext dbContext = scope.ServiceProvider.GetService<cytaVexDbContext>();
        // MigrateAsync applies any pending migrations and creates the database if it does not
        // exist.
        await dbContext.Database.MigrateAsync();
    }

    private static void ConfigureServices(IServiceCollection services)
    {
        string basePath = AppContext.BaseDirectory;

        // appsettings.json is required, so a missing file faults startup. Environment variables
        // are added later, so they override JSON keys with the same name.
        IConfigurationRoot? configuration = new ConfigurationBuilder()
            .SetBasePath(basePath)
            .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
            .AddEnvironmentVariables()
            .Build();

        string? connectionString = configuration.GetConnectionString("Default");
        var builder = new SqlConnectionStringBuilder(connectionString);
        string? dbServer = builder.DataSource;

        services.AddDbContext<cytaVexDbContext>(options =>
        {
            options.UseSqlServer(connectionString, sqlOptions =>
            {
                // Transient SQL failures are retried, and commands may run for up to sixty
                // seconds.
                sqlOptions.EnableRetryOnFailure();
                sqlOptions.CommandTimeout(60);
            });
        }, ServiceLifetime.Scoped, ServiceLifetime.Scoped);

        // DefaultLanguage from configuration takes priority; without it, the current UI culture
        // name is used.
        var selectedLanguage = configuration.GetValue<string?>("DefaultLanguage") ?? System.Globalization.CultureInfo.CurrentUICulture.Name;
        SetLanguage(selectedLanguage ??= "fr");
    }

    private void SplashDoneEvent()
    {
        OnSplashDoneEvent.Invoke(this, EventArgs.Empty);
    }

    private static void SetLanguage(string selectedLanguage = "fr")
    {
        string language = string.Empty;

        if (!string.IsNullOrEmpty(selectedLanguage))
        {
            // Only the listed French names map to "fr". Anything else, such as "fr-CH" or "de-DE",
            // maps to "en".
            language = selectedLanguage switch
            {
                "French" => "fr",
                "fr" => "fr",
                "fr-FR" => "fr",
                "fr-CA" => "fr",
                "fr-BE" => "fr",
                "France" => "fr",
                _ => "en"
            };
        }
        LanguageLocalizer.Instance.LoadLanguage(language);
    }
}
