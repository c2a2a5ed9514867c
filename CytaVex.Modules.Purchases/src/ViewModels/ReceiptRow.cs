using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Purchases;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>
/// Une ligne de la section « Réceptions reçues ». Wrapper léger autour du
/// DTO (pattern déjà utilisé ailleurs — voir <see cref="OrderInvoiceRow"/>),
/// qui pré-formate les montants et expose <c>HasNotes</c> pour ne pas
/// afficher le champ facultatif quand il est vide.
/// </summary>
public sealed class ReceiptRow
{
    /// <summary>
    /// All properties are computed on each read from the DTO, so culture and translation changes
    /// show up the next time the view reads them.
    /// </summary>
    private readonly GoodsReceiptDto _dto;

    public ReceiptRow(GoodsReceiptDto dto) => _dto = dto;

    public string NumberText => $"#{_dto.Number}";

    public string DateText => _dto.Date.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);

    /// <summary>
    /// Both null and empty fall back to an em dash, so the cell never renders blank.
    /// </summary>
    public string ReceivedBy => string.IsNullOrEmpty(_dto.ReceivedBy) ? "—" : _dto.ReceivedBy!;

    public string ValueText => Money.Exact(_dto.ValueExclTax);

    public bool HasStockEntries => _dto.StockEntries > 0;

    /// <summary>
    /// Formatted even when there are no stock entries; the view is expected to gate it on
    /// HasStockEntries.
    /// </summary>
    public string StockText => string.Format(LanguageLocalizer.Instance["ReceiptStockEntriesFormat"], _dto.StockEntries);

    public bool HasNotes => !string.IsNullOrEmpty(_dto.Notes);

    public string Notes => _dto.Notes ?? string.Empty;
}
