using Avalonia.Controls;

namespace CytaVex.Modules.Purchases.Views;

/// <summary>The row templates of the order tabs, joined from the view's markup and code pieces.</summary>
public partial class PurchaseOrderOverviewView
{
    private Control BuildOrderLineRowTemplate() => XamlRowTemplates.Load("PurchaseOrderOverviewView.axaml");

    private Control BuildReceiptRowTemplate() => (Control)RowTemplates.BuildReceiptRow(null);

    private Control BuildOrderInvoiceRowTemplate() => XamlRowTemplates.Load("PurchaseOrderOverviewView.InvoiceRow.axaml");

    private Control BuildOrderDueRowTemplate() => BuildOrderDueRow();
}
