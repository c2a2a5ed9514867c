using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Purchases;

namespace CytaVex.Apps.Module.Suppliers.ViewModels.Overview;

/// <summary>
/// One unattached invoice from a supplier, flattened for the master
/// file detail card.
/// </summary>
public sealed class SupplierInvoiceRow
{
    private readonly UnattachedInvoiceDto invoice;

    /// <summary>
    /// Dto exposes the same instance the display properties read from.
    /// </summary>
    public SupplierInvoiceRow(UnattachedInvoiceDto dto) { invoice = dto; Dto = invoice; }

    public UnattachedInvoiceDto Dto { get; }

    /// <summary>Bare number, or an em dash for drafts that haven't been numbered.</summary>
    public string Number => !string.IsNullOrEmpty(invoice.Number) ? invoice.Number : "—";

    /// <summary>
    /// Month abbreviation follows the localizer's culture, so the same date reads differently per
    /// language.
    /// </summary>
    public string DateText => invoice.Date.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);
    public string TotalText => Money.Exact(invoice.TotalInclTax);

    /// <summary>"Draft" for drafts, otherwise "Issued".</summary>
    public string StatusLabel => LanguageLocalizer.Instance[invoice.IsDraft ? "InvoiceDraft" : "InvoiceIssued"];

    /// <summary>
    /// Drafts get the grey key and everything else green; the two chip keys below are derived from
    /// this one, so changing it recolours the chip background and text together.
    /// </summary>
    public string AccentBrushKey => invoice.IsDraft ? "GrayBrush" : "GreenBrush";
    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);
    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);
}
