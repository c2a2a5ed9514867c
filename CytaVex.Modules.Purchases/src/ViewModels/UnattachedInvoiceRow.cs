using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Purchases;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>
/// A row of the unattached-invoices page: an invoice attached to no order.
/// </summary>
public sealed class UnattachedInvoiceRow
{
    public UnattachedInvoiceRow(UnattachedInvoiceDto dto) => Dto = dto;

    public UnattachedInvoiceDto Dto { get; }

    /// <summary>The invoice's number; a draft has none yet.</summary>
    public string Number => !string.IsNullOrEmpty(Dto.Number) ? Dto.Number! : "—";

    public string SupplierName => Dto.SupplierName ?? string.Empty;

    /// <summary>
    /// Formatted with the localizer's culture, so month names follow the UI language, not the
    /// system.
    /// </summary>
    public string DateText => Dto.Date.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);

    public string TotalText => Money.Exact(Dto.TotalInclTax);

    /// <summary>Draft or issued.</summary>
    public string StatusLabel => LanguageLocalizer.Instance[Dto.IsDraft ? "InvoiceDraft" : "InvoiceIssued"];
}
