/*
 * Starts the test database twice and checks that the first start builds and seeds it while the
 * second changes nothing. After the first start there must be one tenant, the Admin and User
 * roles, one company with both seeded users attached, and every known permission granted to Admin.
 * A per-table snapshot of row counts and hashes must match after the second start. The seeded
 * admin must then sign in with the seeded password and be refused with a wrong one.
 */
using CytaVex.Authorization;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace CytaVex.EntityFrameworkCore.Tests;

public sealed class DatabaseStartTests : IClassFixture<TestDatabase>
{
    private readonly TestDatabase _db;

    public DatabaseStartTests(TestDatabase db) => _db = db;

    [Fact]
    public async Task Start_builds_and_seeds_an_empty_database_a_second_start_changes_nothing_and_admin_signs_in()
    {
        await _db.StartAsync();
        var afterFirst = await SnapshotAsync();

        using (var scope = _db.Services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<PlatformDbContext>();
            Assert.Equal(1, await context.Tenants.CountAsync());
            Assert.Equal(new[] { "Admin", "User" }, await context.Roles.Select(r => r.Name).OrderBy(n => n).ToArrayAsync());
            // Query filters are bypassed so the count sees the company whatever filter the scope
            // applies.
            Assert.Equal(1, await context.Companies.IgnoreQueryFilters().CountAsync());
            // Both seeded accounts belong to the company, each with its role.
            Assert.Equal(2, await context.CompanyUsers.CountAsync());
            var adminRoleId = await context.Roles.Where(r => r.Name == "Admin").Select(r => r.Id).SingleAsync();
            // The number of permissions granted to Admin must equal the size of the full
            // permission list.
            Assert.Equal(RolePermissions.AllPermissions.Count,
                await context.RolePermissions.CountAsync(p => p.RoleId == adminRoleId && p.IsGranted));
        }

        await _db.StartAsync();
        Assert.Equal(afterFirst, await SnapshotAsync());

        using (var scope = _db.Services.CreateScope())
        {
            var login = scope.ServiceProvider.GetRequiredService<LoginService>();
            var result = await login.LoginAsync("admin", "admin");
            Assert.Equal(LoginStatus.Success, result.Status);

            var wrong = await login.LoginAsync("admin", "not-the-password");
            Assert.Equal(LoginStatus.InvalidUserNameOrPassword, wrong.Status);
        }
    }

    /// <summary>Every table of the database with an md5 of all its rows.</summary>
    private async Task<Dictionary<string, string>> SnapshotAsync()
    {
        var tables = new List<string>();
        await using var connection = new NpgsqlConnection(_db.ConnectionString);
        await connection.OpenAsync();
        await using (var list = new NpgsqlCommand(
            "SELECT quote_ident(table_schema) || '.' || quote_ident(table_name) FROM information_schema.tables " +
            "WHERE table_type = 'BASE TABLE' AND table_schema NOT IN ('pg_catalog', 'information_schema')", connection))
        await using (var reader = await list.ExecuteReaderAsync())
            while (await reader.ReadAsync())
                tables.Add(reader.GetString(0));

        var snapshot = new Dictionary<string, string>();
        foreach (var table in tables)
        {
            // For each table this gives the row count and an md5 over all rows cast to text. The
            // rows are sorted first, so the hash does not depend on physical row order. coalesce
            // turns an empty table's null hash into an empty string, giving "0:".
            await using var hash = new NpgsqlCommand($"SELECT count(*) || ':' || coalesce(md5(string_agg(t::text, '|' ORDER BY t::text)), '') FROM {table} t", connection);
            snapshot[table] = (string)await hash.ExecuteScalarAsync();
        }
        Assert.NotEmpty(snapshot);
        return snapshot;
    }
}
