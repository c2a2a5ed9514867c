/*
 * Records goods receipts against purchase orders and reports how much of each order has arrived.
 * GetProgressAsync reads an order and all its receipts without tracking, sums received quantities
 * per order line and values them at the order-line unit price. ReceiveAsync uses that progress to
 * check new quantities against what is left and to number the new receipt. After saving, it calls
 * GetProgressAsync again to build its result. It can also post stock entries through the site
 * stock service, and it moves a Sent order to PartiallyReceived. ReceivedValueInclTaxAsync works
 * out the received value including VAT.
 */
using CytaVex.Carriers;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Purchases;

/// <summary>Réception de marchandises sur un bon de commande (livraisons partielles possibles).</summary>
public class GoodsReceiptService : AppServiceBase, IGoodsReceiptService
{
    private readonly IRepository<GoodsReceipt, Guid> _receipts;
    private readonly IRepository<GoodsReceiptLine, Guid> _receiptLines;
    private readonly IRepository<PurchaseOrder, Guid> _orders;
    private readonly IRepository<PurchaseOrderLine, Guid> _orderLines;
    private readonly Chantier.ISiteStockService _stock;
    private readonly IUnitOfWork _unitOfWork;

    public GoodsReceiptService(
        IRepository<GoodsReceipt, Guid> receipts, IRepository<GoodsReceiptLine, Guid> receiptLines,
        IRepository<PurchaseOrder, Guid> orders, IRepository<PurchaseOrderLine, Guid> orderLines,
        Chantier.ISiteStockService stock, IUnitOfWork unitOfWork,
        ICurrentUser currentUser, ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _receipts = receipts;
        _receiptLines = receiptLines;
        _orders = orders;
        _orderLines = orderLines;
        _stock = stock;
        _unitOfWork = unitOfWork;
    }

    public async Task<ReceiptProgressDto> GetProgressAsync(Guid purchaseOrderId)
    {
        var order = await _orders.GetAll().AsNoTracking().Include(o => o.Lines)
            .FirstOrDefaultAsync(o => o.Id == purchaseOrderId)
            ?? throw new AppException("Bon de commande introuvable.");
        var receipts = await _receipts.GetAll().AsNoTracking().Include(r => r.Lines)
            .Where(r => r.PurchaseOrderId == purchaseOrderId)
            .OrderBy(r => r.Number).ToListAsync();

        // Totals are summed across every receipt of the order. An order line with no receipt yet
        // is missing from the dictionary and reads as 0 through GetValueOrDefault.
        var receivedByLine = receipts.SelectMany(r => r.Lines)
            .GroupBy(l => l.PurchaseOrderLineId)
            .ToDictionary(g => g.Key, g => g.Sum(l => l.QuantityReceived));

        var lines = order.Lines.Select(line => new ReceiptLineProgressDto
        {
            LineId = line.Id,
            Designation = line.Designation,
            Unit = line.Unit,
            Ordered = line.Quantity,
            Received = receivedByLine.GetValueOrDefault(line.Id),
            UnitPrice = line.UnitPrice,
            StockArticleId = line.StockArticleId,
        }).ToList();
        // Used to value each receipt's lines. A receipt line whose order line is no longer on the
        // order is valued at 0.
        var priceOf = order.Lines.ToDictionary(l => l.Id, l => l.UnitPrice);

        var ordered = lines.Sum(l => l.Ordered * l.UnitPrice);
        // Over-received quantities are capped at the ordered quantity. For example, 12 received on
        // 10 ordered at 5 counts as 50, not 60.
        var received = lines.Sum(l => Math.Min(l.Received, l.Ordered) * l.UnitPrice);
        // When the ordered value is 0, Percent is 0, which avoids a division by zero. Otherwise 50
        // received on 200 ordered gives 25.0, and the result never goes above 100.
        return new ReceiptProgressDto
        {
            OrderedValueExclTax = Math.Round(ordered, 2),
            ReceivedValueExclTax = Math.Round(received, 2),
            Percent = ordered > 0 ? Math.Round(Math.Min(received / ordered * 100, 100), 1) : 0,
            Lines = lines,
            Receipts = receipts.Select(r => new GoodsReceiptDto
            {
                Id = r.Id,
                Number = r.Number,
                Date = r.Date,
                ReceivedBy = r.ReceivedBy,
                Notes = r.Notes,
                ValueExclTax = Math.Round(r.Lines.Sum(l => l.QuantityReceived * priceOf.GetValueOrDefault(l.PurchaseOrderLineId)), 2),
                StockEntries = r.Lines.Count(l => l.StockMovementId != null),
            }).ToList(),
        };
    }

    public async Task<GoodsReceiptDto> ReceiveAsync(ReceiveGoodsDto input)
    {
        var order = await _orders.GetAll().Include(o => o.Lines)
            .FirstOrDefaultAsync(o => o.Id == input.PurchaseOrderId)
            ?? throw new AppException("Bon de commande introuvable.");
        if (!order.IsCommitted)
            throw new AppException("GoodsReceiptNeedsSentOrder");

        // Zero and negative quantities are dropped without an error. The call fails only when
        // nothing positive is left.
        var wanted = input.Lines.Where(l => l.Quantity > 0).ToList();
        if (wanted.Count == 0)
            throw new AppException("GoodsReceiptNeedsQuantity");

        // Read before anything is inserted, so Received holds only earlier receipts.
        var progress = await GetProgressAsync(order.Id);
        foreach (var line in wanted)
        {
            var current = progress.Lines.FirstOrDefault(l => l.LineId == line.LineId)
                ?? throw new AppException("GoodsReceiptUnknownLine");
            // The small tolerance absorbs decimal noise. With 10 ordered and 6 received, adding 4
            // passes, while adding 4.001 throws.
            if (current.Received + line.Quantity > current.Ordered + 0.0001m)
                throw new AppException("GoodsReceiptExceedsOrder");
            if (line.CreateStockEntry && line.StockArticleId == null)
                throw new AppException("GoodsReceiptStockNeedsArticle");
        }

        // Number follows the count of existing receipts, so an order with two receipts gets
        // receipt 3.
        var receipt = new GoodsReceipt
        {
            Id = Guid.NewGuid(),
            CompanyId = order.CompanyId,
            PurchaseOrderId = order.Id,
            Number = progress.Receipts.Count + 1,
            Date = input.Date.Date,
            ReceivedBy = string.IsNullOrWhiteSpace(input.ReceivedBy) ? null : input.ReceivedBy.Trim(),
            Notes = string.IsNullOrWhiteSpace(input.Notes) ? null : input.Notes.Trim(),
        };
        await _receipts.InsertAsync(receipt);

        foreach (var line in wanted)
        {
            var orderLine = order.Lines.First(l => l.Id == line.LineId);
            Guid? movementId = null;
            // A stock movement is created only when it is requested, an article is given and the
            // order has a carrier. Otherwise the line is recorded with no movement. The article is
            // also copied onto the tracked order line, which is saved at SaveChangesAsync.
            if (line.CreateStockEntry && line.StockArticleId is { } articleId && order.Carrier is { } carrier)
            {
                var movement = await _stock.EnterAsync(carrier, articleId, line.Quantity, orderLine.UnitPrice,
                    input.Date.Date, "Réception BC " + order.Number + " — " + orderLine.Designation);
                movementId = movement.Id;
                orderLine.StockArticleId = articleId;
            }

            await _receiptLines.InsertAsync(new GoodsReceiptLine
            {
                Id = Guid.NewGuid(),
                CompanyId = order.CompanyId,
                GoodsReceiptId = receipt.Id,
                PurchaseOrderLineId = line.LineId,
                QuantityReceived = line.Quantity,
                StockMovementId = movementId,
            });
        }

        // Only a Sent order changes status here. Every other status is left as it is.
        if (order.Status == PurchaseOrderStatus.Sent)
            order.Status = PurchaseOrderStatus.PartiallyReceived;

        await _unitOfWork.SaveChangesAsync();
        // Re-reading after the save fills in ValueExclTax and StockEntries for the new receipt.
        return (await GetProgressAsync(order.Id)).Receipts.First(r => r.Id == receipt.Id);
    }

    public async Task<decimal> ReceivedValueInclTaxAsync(Guid purchaseOrderId)
    {
        var order = await _orders.GetAll().AsNoTracking().Include(o => o.Lines)
            .FirstOrDefaultAsync(o => o.Id == purchaseOrderId);
        // A missing order yields 0 here, whereas the other methods throw.
        if (order == null)
            return 0;
        // The sum per order line runs in the database. It keeps only the receipt lines whose
        // receipt belongs to this order.
        var receivedByLine = await _receiptLines.GetAll().AsNoTracking()
            .Where(l => _receipts.GetAll().Any(r => r.Id == l.GoodsReceiptId && r.PurchaseOrderId == purchaseOrderId))
            .GroupBy(l => l.PurchaseOrderLineId)
            .Select(g => new { LineId = g.Key, Quantity = g.Sum(l => l.QuantityReceived) })
            .ToListAsync();
        return Math.Round(receivedByLine.Sum(r =>
        {
            var line = order.Lines.FirstOrDefault(l => l.Id == r.LineId);
            if (line == null)
                return 0m;
            var ht = Math.Min(r.Quantity, line.Quantity) * line.UnitPrice;
            // VAT is rounded per line, away from zero. For example, 10.05 net at 5.5 gives
            // 0.55275, which rounds to 0.55, so the line adds 10.60.
            return ht + Math.Round(ht * line.VatRate / 100m, 2, MidpointRounding.AwayFromZero);
        }), 2);
    }
}
