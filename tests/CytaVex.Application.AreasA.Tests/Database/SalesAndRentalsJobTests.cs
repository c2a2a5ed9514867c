/*
 * Runs commission, lease and arrears jobs through the real application services on the AreasB
 * database, each test in its own scope. Each test follows a record through its states. A
 * commission goes from provision to validation and then reversal, and a lease from activation
 * through notice to termination. Rents go from billing to partial payment and a single reminder.
 */
using CytaVex.Clients;
using CytaVex.Crm;
using CytaVex.Domain;
using CytaVex.Rentals;
using CytaVex.Sales;
using Microsoft.Extensions.DependencyInjection;
using CytaVex.Application.AreasB.Tests.Database;

namespace CytaVex.Application.AreasA.Tests.Database;

/// <summary>Jobs of Sales and Rentals through the real services on a real database.</summary>
public class SalesAndRentalsJobTests(AreasBDatabase database) : IClassFixture<AreasBDatabase>
{
    [Fact]
    public async Task A_sale_provisions_the_sellers_commission_which_is_validated_paid_and_reversed_on_cancel()
    {
        using var scope = database.Services.CreateScope();
        var commissions = scope.ServiceProvider.GetRequiredService<ICommissionAppService>();
        // Id 42 gets 2 % by default and 3 % for parking; the sale below is an apartment, so the
        // default rate applies.
        await commissions.SaveRateAsync(42, 2m, null, null);
        await commissions.SaveRateAsync(42, 3m, null, PropertyKind.Parking);

        var unit = Guid.NewGuid();
        var provisioned = await commissions.ProvisionForSaleAsync(PropertyKind.Apartment, unit, "A-12", Guid.NewGuid(), "Benali", 10_000_000m, 42);
        // 2 % of 10 000 000 gives the 200 000 provisioned.
        Assert.Equal((200_000m, CommissionStatus.Provisioned), (provisioned.Amount, provisioned.Status));
        // The same sale provisioned twice keeps one commission.
        Assert.Equal(provisioned.Id, (await commissions.ProvisionForSaleAsync(PropertyKind.Apartment, unit, "A-12", Guid.NewGuid(), "Benali", 10_000_000m, 42)).Id);

        // Paying before validation throws AppException.
        await Assert.ThrowsAsync<AppException>(() => commissions.MarkPaidAsync(provisioned.Id));
        await commissions.ValidateAsync(provisioned.Id);
        // Totals are grouped by status, and the validated bucket holds the 200 000.
        var totals = await commissions.GetTotalsByStatusAsync(new PagedCommissionRequestDto());
        Assert.Equal(200_000m, totals[CommissionStatus.Validated]);

        // Cancelling the sale of the same unit reverses the commission.
        var cancelled = await commissions.OnSaleCancelledAsync(PropertyKind.Apartment, unit);
        Assert.Equal(CommissionStatus.Reversed, cancelled.Status);
    }

    [Fact]
    public async Task A_notice_prorates_the_exit_month_once_when_the_notice_run_ends_the_lease()
    {
        using var scope = database.Services.CreateScope();
        var provider = scope.ServiceProvider;
        var tenant = new Client { Id = Guid.NewGuid(), CompanyId = CytaVex.Authorization.AppSession.State.CompanyId, FirstName = "Lina", LastName = "Mansouri" };
        await provider.GetRequiredService<IRepository<Client, Guid>>().InsertAsync(tenant);
        await provider.GetRequiredService<IUnitOfWork>().SaveChangesAsync();

        var leases = provider.GetRequiredService<ILeaseAppService>();
        // The lease starts on the first of next month, so every period lies in the future when
        // notice is given today.
        var start = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1);
        var lease = await leases.SaveAsync(new SaveLeaseDto
        {
            TenantId = tenant.Id, PropertyKind = "listing", PropertyId = Guid.NewGuid(), PropertyLabel = "F2 Kouba",
            StartDate = start, DurationMonths = 12, MonthlyRent = 30_000m, MonthlyCharges = 2_000m, DueDayOfMonth = 5,
        });
        await leases.ActivateAsync(lease.Id);
        // Notice takes effect on the 15th of the second month: the start, plus one month, plus 14
        // days.
        var effective = start.AddMonths(1).AddDays(14);
        await leases.GiveNoticeAsync(lease.Id, DateTime.Today, effective);

        // The run is dated one day after the effective date, so the notice is due.
        await leases.TerminateDueNoticesAsync(effective.AddDays(1));

        Assert.Equal(LeaseStatus.Terminated, (await leases.GetAsync(lease.Id)).Status);
        var exit = (await leases.GetRentsAsync(lease.Id)).Single(r => r.Period == start.AddMonths(1));
        // The single exit-month rent is 15 days of rent plus charges: 32 000 × 15 / days in that
        // month, rounded to 2 places away from zero, which gives 16 000 in a 30-day month.
        Assert.Equal(Math.Round(32_000m * 15 / DateTime.DaysInMonth(effective.Year, effective.Month), 2, MidpointRounding.AwayFromZero), exit.Amount);
    }

    [Fact]
    public async Task An_activated_lease_bills_its_rents_and_late_rents_raise_one_reminder()
    {
        using var scope = database.Services.CreateScope();
        var provider = scope.ServiceProvider;
        var tenant = new Client { Id = Guid.NewGuid(), CompanyId = CytaVex.Authorization.AppSession.State.CompanyId, FirstName = "Samir", LastName = "Haddad" };
        await provider.GetRequiredService<IRepository<Client, Guid>>().InsertAsync(tenant);
        await provider.GetRequiredService<IUnitOfWork>().SaveChangesAsync();

        var leases = provider.GetRequiredService<ILeaseAppService>();
        // Started three months ago, so several rents are already past due.
        var start = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-3);
        var lease = await leases.SaveAsync(new SaveLeaseDto
        {
            TenantId = tenant.Id, PropertyKind = "listing", PropertyId = Guid.NewGuid(), PropertyLabel = "Studio Hydra",
            StartDate = start, DurationMonths = 12, MonthlyRent = 30_000m, MonthlyCharges = 2_000m, DueDayOfMonth = 5,
        });
        await leases.ActivateAsync(lease.Id);
        var rents = await leases.GetRentsAsync(lease.Id);
        // Twelve monthly rents, each 30 000 rent plus 2 000 charges.
        Assert.Equal(12, rents.Count);
        Assert.All(rents, r => Assert.Equal(32_000m, r.Amount));

        var settled = await leases.SettleRentAsync(rents[0].Id, 10_000m);
        // 10 000 paid on 32 000 leaves 22 000 outstanding.
        Assert.Equal((RentStatus.PartiallyPaid, 22_000m), (settled.Status, settled.Remaining));

        var arrears = provider.GetRequiredService<IRentArrearsAppService>();
        // With seven days' grace the overdue rents give one reminder; a second run finds it still
        // open and creates none.
        var run = await arrears.GenerateRemindersAsync(graceDays: 7);
        Assert.Equal(1, run.Created);
        Assert.Equal(1, (await arrears.GenerateRemindersAsync(graceDays: 7)).AlreadyOpen);
        var late = (await arrears.GetArrearsAsync(tenant.Id)).Single();
        Assert.True(late.HasOpenReminder);
        // The arrears total equals the sum of the late rents' remaining amounts.
        Assert.Equal(late.Rents.Sum(r => r.Remaining), late.Total);
    }
}
