using CytaVex.Authorization;
using CytaVex.EntityFrameworkCore;
using CytaVex.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CytaVex.Application.AreasA.Tests.Database;

/// <summary>
/// A PostgreSQL database of its own (unique name, dropped afterwards) with the services the
/// product builds: core, platform application, application and EF modules on
/// Database:Provider = PostgreSQL, started and seeded as the product starts, the session on the
/// seeded company.
/// </summary>
public sealed class AreasADatabase : IAsyncLifetime
{
    private static readonly string BaseConnectionString =
        Environment.GetEnvironmentVariable("CYTAVEX_TEST_PG") ?? "Host=localhost;Port=5432;Username=cytavex;Password=cytavex";

    private readonly string _name = "cytavex_areasa_test_" + Guid.NewGuid().ToString("N");

    public ServiceProvider Services { get; }

    public AreasADatabase()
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
        new CytaVexApplicationModule().ConfigureServices(services, configuration);
        new CytaVexEntityFrameworkModule().ConfigureServices(services, configuration);
        Services = services.BuildServiceProvider();
    }

    public async Task InitializeAsync()
    {
        AppSession.State.Clear();
        await PlatformDatabaseStartup.InitializeAsync(Services);
        using var scope = Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<PlatformDbContext>();
        AppSession.State.CompanyId = await context.Set<Company.Company>().Select(company => (Guid?)company.Id).FirstOrDefaultAsync();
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
