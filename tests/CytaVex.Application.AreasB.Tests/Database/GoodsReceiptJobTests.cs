/*
 * Takes a purchase order through two goods receipts and into site stock. The test inserts a stock
 * article and a sent order with one line of 100 at 10, attached to a carrier. It receives 60 and
 * then 40 and expects one more unit to be refused. Stock is read back by the same carrier, which
 * links the receipts to the stock row.
 */
using CytaVex.Carriers;
using CytaVex.Chantier;
using CytaVex.Domain;
using CytaVex.Purchases;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Application.AreasB.Tests.Database;

/// <summary>
/// Stock movements from goods receipts, through the real services (Purchases → site stock):
/// each receipt enters the received quantity at the order price on the order's carrier, several
/// deliveries may follow, and nothing beyond the ordered quantity is received.
/// </summary>
public class GoodsReceiptJobTests(AreasBDatabase database) : IClassFixture<AreasBDatabase>
{
    [Fact]
    public async Task Receipts_enter_stock_until_the_ordered_quantity()
    {
        using var scope = database.Services.CreateScope();
        var provider = scope.ServiceProvider;
        var companyId = CytaVex.Authorization.AppSession.State.CompanyId;
        var article = new StockArticle { Id = Guid.NewGuid(), CompanyId = companyId, Name = "Ciment CPJ 45", Unit = "sac" };
        await provider.GetRequiredService<IRepository<StockArticle, Guid>>().InsertAsync(article);
        var carrier = new CarrierRef("promotion", Guid.NewGuid());
        var order = new PurchaseOrder
        {
            Id = Guid.NewGuid(), CompanyId = companyId, Subject = "Ciment", Number = "BC-2025-010",
            Status = PurchaseOrderStatus.Sent, SupplierId = Guid.NewGuid(), SupplierName = "Lafarge",
        };
        // The carrier set here is the one GetStockAsync is later queried with.
        order.SetCarrier(carrier);
        var line = new PurchaseOrderLine { Id = Guid.NewGuid(), Designation = "Ciment", Quantity = 100, UnitPrice = 10m, VatRate = 19 };
        order.Lines.Add(line);
        await provider.GetRequiredService<IRepository<PurchaseOrder, Guid>>().InsertAsync(order);
        // Commits the article and the order before the service reads them.
        await provider.GetRequiredService<IUnitOfWork>().SaveChangesAsync();

        var receipts = provider.GetRequiredService<IGoodsReceiptService>();
        // Each receipt targets the single line and asks for a stock entry on the article.
        ReceiveGoodsDto Receive(decimal quantity) => new()
        {
            PurchaseOrderId = order.Id,
            Lines = [new ReceiveLineDto { LineId = line.Id, Quantity = quantity, CreateStockEntry = true, StockArticleId = article.Id }],
        };

        // Receipts are numbered per order, starting at 1.
        var first = await receipts.ReceiveAsync(Receive(60));
        Assert.Equal(1, first.Number);
        Assert.Equal(1, first.StockEntries);
        var second = await receipts.ReceiveAsync(Receive(40));
        Assert.Equal(2, second.Number);
        // 60 + 40 already reaches the 100 ordered, so even 1 more is refused with AppException.
        await Assert.ThrowsAsync<AppException>(() => receipts.ReceiveAsync(Receive(1)));

        var stock = Assert.Single(await provider.GetRequiredService<ISiteStockService>().GetStockAsync(carrier));
        Assert.Equal(100m, stock.Quantity);
        // Both entries use the order price of 10, so there is one stock row of 100 at an average
        // of 10.
        Assert.Equal(10m, stock.AverageCost);
        Assert.True((await receipts.GetProgressAsync(order.Id)).IsComplete);
    }
}
