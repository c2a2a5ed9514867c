/*
 * Follows a works order through its work situations. The order is 10 000 excl. tax at 19 % VAT,
 * with 5 % retention on the excl.-tax base and a 12-month guarantee. Validated situations create a
 * "SIT:" journal entry and a supplier due for their net. Final acceptance then totals the
 * retention and creates a release due one guarantee period later.
 */
using CytaVex.Accounting;
using CytaVex.Domain;
using CytaVex.Purchases;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Application.AreasB.Tests.Database;

/// <summary>
/// Work situations of a works order, through the real service (Purchases): cumulative billing,
/// validation into the ledger and a supplier due, retention release at final acceptance.
/// </summary>
public class WorkSituationJobTests(AreasBDatabase database) : IClassFixture<AreasBDatabase>
{
    [Fact]
    public async Task Situations_bill_the_progress_and_final_acceptance_releases_the_retention()
    {
        using var scope = database.Services.CreateScope();
        var provider = scope.ServiceProvider;
        await provider.GetRequiredService<IAccountAppService>().SeedDefaultChartAsync();

        var order = new PurchaseOrder
        {
            Id = Guid.NewGuid(), CompanyId = CytaVex.Authorization.AppSession.State.CompanyId,
            Subject = "Gros œuvre bloc A", Number = "BC-2025-001", Status = PurchaseOrderStatus.Sent,
            SupplierId = Guid.NewGuid(), SupplierName = "Béton Est", RetentionPercent = 5m,
            RetentionBasis = RetentionBasis.ExclTax, GuaranteeMonths = 12,
        };
        order.Lines.Add(new PurchaseOrderLine { Id = Guid.NewGuid(), Designation = "Béton", Quantity = 1, UnitPrice = 10_000m, VatRate = 19 });
        await provider.GetRequiredService<IRepository<PurchaseOrder, Guid>>().InsertAsync(order);
        await provider.GetRequiredService<IUnitOfWork>().SaveChangesAsync();

        var situations = provider.GetRequiredService<IWorkSituationAppService>();
        // 30 % of 10 000 is 3 000, plus 570 VAT = 3 570. Retention is 5 % of 3 000 = 150, so the
        // net is 3 420.
        var first = await situations.SaveDraftAsync(new SaveWorkSituationDto { PurchaseOrderId = order.Id, CumulativePercent = 30m, Date = new DateTime(2025, 3, 31) });
        first = await situations.ValidateAsync(first.Id);
        Assert.Equal(WorkSituationStatus.Validated, first.Status);
        Assert.Equal(1, first.Number);
        Assert.Equal(3_420m, first.NetPayable);

        // Progress is cumulative, so this situation bills 50 % − 30 % = 20 %, which is 2 000.
        var second = await situations.SaveDraftAsync(new SaveWorkSituationDto { PurchaseOrderId = order.Id, CumulativePercent = 50m, Date = new DateTime(2025, 4, 30) });
        Assert.Equal(2, second.Number);
        Assert.Equal(2_000m, second.Amount);
        await situations.ValidateAsync(second.Id);
        // A cumulative 40 % falls below the 50 % already billed, so it is refused.
        await Assert.ThrowsAsync<AppException>(() => situations.SaveDraftAsync(
            new SaveWorkSituationDto { PurchaseOrderId = order.Id, CumulativePercent = 40m }));
        // The cumulative progress lives between 0 and 100 %: 120 % is refused, 100 % is kept.
        Assert.Equal("SitPercentOutOfRange", (await Assert.ThrowsAsync<AppException>(() => situations.SaveDraftAsync(
            new SaveWorkSituationDto { PurchaseOrderId = order.Id, CumulativePercent = 120m }))).Message);
        // The 100 % draft is never validated, so it adds no due and no journal entry.
        Assert.Equal(10_000m, (await situations.SaveDraftAsync(new SaveWorkSituationDto { PurchaseOrderId = order.Id, CumulativePercent = 100m })).CumulativeAmount);

        var dues = await situations.GetDuesForOrderAsync(order.Id);
        // One due per validated situation. The second is 2 000 + 380 VAT − 100 retention = 2 280.
        Assert.Equal(new[] { 3_420m, 2_280m }, dues.Select(due => due.Amount));
        Assert.All(dues, due => Assert.Equal(SupplierDueKind.SituationNet, due.Kind));

        var entries = await provider.GetRequiredService<IJournalAppService>().GetEntriesByReferencePrefixAsync("SIT:");
        Assert.Equal(2, entries.Count);
        // Each entry's debits equal its credits.
        Assert.All(entries, entry => Assert.Equal(entry.Lines.Sum(line => line.Debit), entry.Lines.Sum(line => line.Credit)));

        // The retention totals 150 + 100 = 250, and the release is due 12 months after the
        // acceptance on 15 June.
        var summary = await situations.RegisterFinalAcceptanceAsync(order.Id, new DateTime(2025, 6, 15));
        Assert.Equal(250m, summary.RetainedTotal);
        Assert.Equal(new DateTime(2026, 6, 15), summary.ReleaseDueDate);
        var release = Assert.Single(await situations.GetDuesForOrderAsync(order.Id), due => due.Kind == SupplierDueKind.RetentionRelease);
        Assert.Equal(250m, release.Amount);

        // The held retentions list shows this order with its release due.
        var held = Assert.Single(await situations.GetHeldRetentionsAsync(), row => row.PurchaseOrderId == order.Id);
        Assert.True(held.HasReleaseDue);
    }
}
