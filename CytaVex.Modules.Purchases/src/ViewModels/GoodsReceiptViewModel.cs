/*
 * Records the receipt of a sent purchase order's goods. On load, GoodsReceiptViewModel reads the
 * order's receipt progress and, when the order has a carrier, the stock articles. It then wraps
 * each progress line in a ReceiptLineRow that proposes the remaining quantity and the line's
 * matching article. SaveCommand sends one ReceiveGoodsDto covering every row and closes the panel
 * with the view model itself as result. On failure the panel stays open and shows the localized
 * exception message, while CloseCommand closes with a null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Chantier;
using CytaVex.Purchases;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>What the goods receipt panel is opened for: the sent order whose goods arrive.</summary>
public sealed record GoodsReceiptContext(PurchaseOrderDto Order);

/// <summary>One order line in the goods receipt panel: ordered, already received, received today.</summary>
public sealed class ReceiptLineRow : ReactiveObject
{
    public ReceiptLineRow(ReceiptLineProgressDto line, StockArticleDto article)
    {
        Line = line;
        // The quantity received today defaults to everything still outstanding, and the user can
        // lower it or clear it.
        Quantity = line.Remaining;
        Article = article;
    }

    public ReceiptLineProgressDto Line { get; }

    public string Designation => Line.Designation;
    /// <summary>
    /// TrimEnd drops the trailing space when there is no unit. Example: 3 with unit kg shows "3
    /// kg", and 3 with no unit shows "3".
    /// </summary>
    public string OrderedText => $"{Line.Ordered:0.##} {Line.Unit}".TrimEnd();
    public string ReceivedText => $"{Line.Received:0.##} {Line.Unit}".TrimEnd();
    public bool HasRemaining => Line.Remaining > 0;

    [Reactive] public decimal? Quantity { get; set; }
    [Reactive] public bool CreateStockEntry { get; set; }
    [Reactive] public StockArticleDto Article { get; set; }
}

/// <summary>
/// Slide-in: receives an order's goods, line by line, and may feed the carrier's site stock. Closes
/// with itself as its result once the receipt is recorded.
/// </summary>
public class GoodsReceiptViewModel : LazyLoadedViewModelBase
{
    private readonly IGoodsReceiptService _receipts;
    private readonly ISiteStockService _stock;
    private readonly PurchaseOrderDto _order;

    public GoodsReceiptViewModel(IGoodsReceiptService receipts, ISiteStockService stock, GoodsReceiptContext context)
    {
        _receipts = receipts;
        _stock = stock;
        _order = context.Order;
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<GoodsReceiptViewModel>(null));
        BeginLoading();
    }

    /// <summary>
    /// The order number is preferred in the title, and the subject is used when there is no number.
    /// </summary>
    public string Title => LanguageLocalizer.Instance["Receive"] + " · " + (_order.Number ?? _order.Subject);

    /// <summary>Stock entries need a carrier (the site whose stock is fed).</summary>
    public bool CanFeedStock => _order.CarrierType is not null && _order.CarrierId is not null;

    [Reactive] public DateTimeOffset? Date { get; set; } = DateTimeOffset.Now.Date;
    [Reactive] public string ReceivedBy { get; set; } = string.Empty;
    [Reactive] public string Notes { get; set; } = string.Empty;
    [Reactive] public string Message { get; set; } = string.Empty;
    [Reactive] public List<ReceiptLineRow> Lines { get; set; } = [];
    [Reactive] public List<StockArticleDto> Articles { get; set; } = [];

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    protected override async Task OnLoadAsync()
    {
        var progress = await _receipts.GetProgressAsync(_order.Id);
        // Without a carrier, Articles stays empty, so every row below gets a null article.
        if (CanFeedStock)
            Articles = await _stock.GetArticlesAsync();
        Lines = progress.Lines
            .Select(line => new ReceiptLineRow(line, Articles.FirstOrDefault(a => a.Id == line.StockArticleId)))
            .ToList();
    }

    private async Task SaveAsync()
    {
        // The previous error is cleared first, so a message shown after this attempt always comes
        // from this attempt.
        Message = string.Empty;
        try
        {
            await _receipts.ReceiveAsync(new ReceiveGoodsDto
            {
                PurchaseOrderId = _order.Id,
                Date = (Date ?? DateTimeOffset.Now).Date,
                ReceivedBy = ReceivedBy,
                Notes = Notes,
                Lines = Lines.Select(row => new ReceiveLineDto
                {
                    LineId = row.Line.LineId,
                    Quantity = row.Quantity ?? 0m,
                    CreateStockEntry = CanFeedStock && row.CreateStockEntry,
                    StockArticleId = row.Article?.Id,
                }).ToList(),
            });
            // Closing with this as result tells the opener the receipt was recorded, whereas
            // CloseCommand passes null.
            SlidingContentService.Instance.CloseSlidingContent<GoodsReceiptViewModel>(this);
        }
        catch (Exception ex)
        {
            // The exception message is used as a localization key.
            Message = LanguageLocalizer.Instance[ex.Message];
        }
    }
}
