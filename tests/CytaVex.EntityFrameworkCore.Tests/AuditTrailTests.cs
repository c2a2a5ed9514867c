/*
 * Checks that saves through the EF layer write rows to AuditLogs saying which user changed which
 * entity and, for updates, which fields changed from what to what. Each test runs the fixture's
 * start first, then reads the seeded admin user and puts it in the process-wide AppSession. That
 * is how the audit rows get their UserId. Each step uses a new DI scope, and so a new context, so
 * the final read only sees what the earlier saves committed.
 */
using System.Text.Json;
using CytaVex.Accounting;
using CytaVex.Authorization;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.EntityFrameworkCore.Tests;

/// <summary>Every change leaves an audit row saying who changed what.</summary>
public sealed class AuditTrailTests : IClassFixture<TestDatabase>
{
    /// <summary>
    /// IClassFixture gives both tests one shared database, so StartAsync runs once per test against
    /// the same data.
    /// </summary>
    private readonly TestDatabase _db;

    public AuditTrailTests(TestDatabase db) => _db = db;

    [Fact]
    public async Task A_change_records_the_user_the_entity_and_each_changed_field_from_and_to()
    {
        await _db.StartAsync();
        long adminId;
        Guid rateId;
        using (var scope = _db.Services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<PlatformDbContext>();
            // SingleAsync throws unless exactly one seeded user is named admin.
            adminId = await context.Users.Where(u => u.UserName == "admin").Select(u => u.Id).SingleAsync();
            AppSession.UserId = adminId;
            // SingleAsync also assumes the seeded database holds exactly one company.
            AppSession.CompanyId = await context.Companies.Select(c => c.Id).SingleAsync();
        }

        using (var scope = _db.Services.CreateScope())
        {
            var rates = scope.ServiceProvider.GetRequiredService<IRepository<VatRateSetting, Guid>>();
            // The seeded 9 percent rate must exist; its stored name is the "from" value asserted
            // below.
            var rate = await rates.FirstOrDefaultAsync(r => r.Percent == 9);
            rateId = rate.Id;
            rate.Name = "Taux intermédiaire";
            await rates.UpdateAsync(rate);
            // The update is saved in its own scope, so the delete that follows loads the committed
            // row.
            await scope.ServiceProvider.GetRequiredService<IUnitOfWork>().SaveChangesAsync();
        }

        using (var scope = _db.Services.CreateScope())
        {
            var rates = scope.ServiceProvider.GetRequiredService<IRepository<VatRateSetting, Guid>>();
            await rates.DeleteAsync(rateId);
            await scope.ServiceProvider.GetRequiredService<IUnitOfWork>().SaveChangesAsync();
        }

        using (var scope = _db.Services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<PlatformDbContext>();
            // EntityId is stored as text, so the Guid is compared as a string; ordering by Id puts
            // the update row before the delete row.
            var rows = await context.AuditLogs
                .Where(a => a.EntityName == nameof(VatRateSetting) && a.EntityId == rateId.ToString())
                .OrderBy(a => a.Id)
                .ToListAsync();

            Assert.Equal(new[] { "Updated", "Deleted" }, rows.Select(r => r.ChangeKind));
            Assert.All(rows, r => Assert.Equal(adminId, r.UserId));

            // Only the field the user changed is in the diff; the stamps the save sets are not.
            var changes = JsonDocument.Parse(rows[0].ChangesJson).RootElement;
            Assert.Equal(new[] { "Name" }, changes.EnumerateObject().Select(p => p.Name));
            Assert.Equal("Taux réduit", changes.GetProperty("Name").GetProperty("from").GetString());
            Assert.Equal("Taux intermédiaire", changes.GetProperty("Name").GetProperty("to").GetString());
            // A delete records no field diff, so its ChangesJson is null.
            Assert.Null(rows[1].ChangesJson);
        }
    }

    [Fact]
    public async Task A_new_row_whose_key_the_database_generates_is_recorded_under_its_stored_key()
    {
        await _db.StartAsync();
        using var scope = _db.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<PlatformDbContext>();
        AppSession.UserId = await context.Users.Where(u => u.UserName == "admin").Select(u => u.Id).SingleAsync();

        var role = new CytaVex.Authorization.Roles.Role(null, "Comptable", "Comptable");
        context.Roles.Add(role);
        await context.SaveChangesAsync();
        // The changes are drained after SaveChangesAsync, so the key they carry is the one the
        // database assigned on insert.
        var changes = context.DrainChanges();

        var created = await context.AuditLogs.SingleAsync(a => a.EntityName == "Role" && a.ChangeKind == "Created");
        Assert.Equal(role.Id.ToString(), created.EntityId);
        Assert.Equal(role.Id.ToString(), changes.Single(c => c.EntityName == "Role").EntityId);
    }
}
