using CytaVex.Authorization;
using CytaVex.EntityFrameworkCore;
using CytaVex.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

// The session (AppSession) is process-wide, so the database classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CytaVex.Domain.Tests.Database;

/// <summary>
/// A PostgreSQL database of its own (unique name, dropped afterwards), with the services the
/// product builds for these assemblies: the core module, the platform application module and the
/// EF module on Database:Provider = PostgreSQL, started and seeded as the product starts it.
/// </summary>
public sealed class PlatformDatabase : IAsyncLifetime
{
    private static readonly string BaseConnectionString =
        Environment.GetEnvironmentVariable("CYTAVEX_TEST_PG") ?? "Host=localhost;Port=5432;Username=cytavex;Password=cytavex";

    private readonly string _name = "cytavex_domain_test_" + Guid.NewGuid().ToString("N");

    public ServiceProvider Services { get; }

    public PlatformDatabase()
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ConnectionStrings:Default"] = new NpgsqlConnectionStringBuilder(BaseConnectionString) { Database = _name }.ConnectionString,
                ["Database:Provider"] = "PostgreSQL",
            })
            .Build();
        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(configuration);
        new CytaVexCoreModule().ConfigureServices(services, configuration);
        new PlatformApplicationModule().ConfigureServices(services, configuration);
        new CytaVexEntityFrameworkModule().ConfigureServices(services, configuration);
        Services = services.BuildServiceProvider();
    }

    public async Task InitializeAsync()
    {
        AppSession.State.Clear();
        await PlatformDatabaseStartup.InitializeAsync(Services);
    }

    public Task DisposeAsync()
    {
        AppSession.State.Clear();
        Services.Dispose();
        NpgsqlConnection.ClearAllPools();
        using var connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(BaseConnectionString) { Database = "postgres" }.ConnectionString);
        connection.Open();
        using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{_name}\" WITH (FORCE)", connection);
        drop.ExecuteNonQuery();
        return Task.CompletedTask;
    }
}
