using CytaVex.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CytaVex.EntityFrameworkCore.Tests;

/// <summary>
/// One PostgreSQL database per test class (unique name, dropped afterwards), with the services
/// built as the product builds them: the core module, then the EF module on Database:Provider =
/// PostgreSQL. The ambient session (AppSession) is cleared around each class.
/// </summary>
public sealed class TestDatabase : IDisposable
{
    private static readonly string BaseConnectionString =
        Environment.GetEnvironmentVariable("CYTAVEX_TEST_PG") ?? "Host=localhost;Port=5432;Username=cytavex;Password=cytavex";

    public string Name { get; } = "cytavex_test_" + Guid.NewGuid().ToString("N");

    public string ConnectionString { get; }

    public ServiceProvider Services { get; }

    public TestDatabase()
    {
        ConnectionString = new NpgsqlConnectionStringBuilder(BaseConnectionString) { Database = Name }.ConnectionString;
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ConnectionStrings:Default"] = ConnectionString,
                ["Database:Provider"] = "PostgreSQL",
            })
            .Build();
        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(configuration);
        new CytaVexCoreModule().ConfigureServices(services, configuration);
        new CytaVexEntityFrameworkModule().ConfigureServices(services, configuration);
        Services = services.BuildServiceProvider();
        AppSession.State.Clear();
    }

    /// <summary>Runs the product's database step of the start, which comes before any sign-in.</summary>
    public async Task StartAsync()
    {
        AppSession.State.Clear();
        await PlatformDatabaseStartup.InitializeAsync(Services);
    }

    public void Dispose()
    {
        AppSession.State.Clear();
        Services.Dispose();
        NpgsqlConnection.ClearAllPools();
        using var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(BaseConnectionString) { Database = "postgres" }.ConnectionString);
        connection.Open();
        using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{Name}\" WITH (FORCE)", connection);
        drop.ExecuteNonQuery();
    }
}
