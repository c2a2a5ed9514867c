/*
 * Supplier purchases tab view; construction only loads its markup.
 */
using Avalonia.Controls;

namespace CytaVex.Apps.Module.Suppliers.Views.Overview;

public partial class SupplierPurchasesTab : UserControl
{
    public SupplierPurchasesTab()
    {
        InitializeComponent();
    }
}
