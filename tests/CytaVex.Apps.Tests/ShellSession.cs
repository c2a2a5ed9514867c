using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.Startup;
using Npgsql;

[assembly: AvaloniaTestApplication(typeof(CytaVex.Apps.Tests.ShellSession))]
// One application and one UI thread for all tests, as the program has: the shell starts once, and
// work a test leaves running (a save, a settings write) still finishes on that thread afterwards.
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CytaVex.Apps.Tests;

/// <summary>
/// The program as its start builds it: the real App (theme, languages) on the headless platform,
/// then <see cref="AppBootstrapper.InitializeAsync"/> against a PostgreSQL database of its own
/// (unique name, dropped when the tests end), with the local API on. The licence check stays in
/// force (it always refuses here), so the tests begin behind it.
/// </summary>
public static class ShellSession
{
    public static readonly string BaseConnectionString =
        Environment.GetEnvironmentVariable("CYTAVEX_TEST_PG") ?? "Host=localhost;Port=5432;Username=cytavex;Password=cytavex";

    public static readonly string DatabaseName = "cytavex_shell_test_" + Guid.NewGuid().ToString("N");

    public static readonly int ApiPort = 47000 + Random.Shared.Next(900);

    private static Task _started;

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseSkia().WithInterFont().UseReactiveUI()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

    /// <summary>Settings, sidebar and printed files go to a folder of their own, not the user's.</summary>
    [ModuleInitializer]
    internal static void UseOwnFolders()
    {
        var home = Path.Combine(Path.GetTempPath(), "cytavex-shell-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        // Printed documents too: test projects running side by side don't see each other's files.
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("ConnectionStrings__Default",
            new NpgsqlConnectionStringBuilder(BaseConnectionString) { Database = DatabaseName }.ConnectionString);
        Environment.SetEnvironmentVariable("Database__Provider", "PostgreSQL");
        Environment.SetEnvironmentVariable("Integration__Api__Enabled", "true");
        Environment.SetEnvironmentVariable("Integration__Api__Port", ApiPort.ToString());
        AppDomain.CurrentDomain.ProcessExit += (_, _) => DropDatabase();
    }

    /// <summary>Starts the shell once for all tests, as the splash does (off the UI thread).</summary>
    public static Task StartAsync()
    {
        AppBootstrapper.Product ??= new CytaVexProductStartup();
        return _started ??= Task.Run(AppBootstrapper.InitializeAsync);
    }

    public static IServiceProvider Services => ApplicationServiceProvider.Provider;

    private static void DropDatabase()
    {
        try
        {
            NpgsqlConnection.ClearAllPools();
            using var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(BaseConnectionString) { Database = "postgres" }.ConnectionString);
            connection.Open();
            using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{DatabaseName}\" WITH (FORCE)", connection);
            drop.ExecuteNonQuery();
        }
        catch (Exception)
        {
            // Nothing to drop when the start never created it.
        }
    }
}
