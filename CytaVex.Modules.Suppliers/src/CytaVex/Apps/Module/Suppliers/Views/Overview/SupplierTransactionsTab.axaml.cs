using Avalonia.Controls;

namespace CytaVex.Apps.Module.Suppliers.Views.Overview;

/// <summary>The supplier's history: the projects it worked on, from the record's view model.</summary>
public partial class SupplierTransactionsTab : UserControl
{
    public SupplierTransactionsTab()
    {
        InitializeComponent();
    }
}
