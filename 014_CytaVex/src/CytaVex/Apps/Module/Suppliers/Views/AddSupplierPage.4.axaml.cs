using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Suppliers.ViewModels;

namespace CytaVex.Apps.Module.Suppliers.Views;

public partial class AddSupplierPage : ReactiveUserControl<AddSupplierViewModel>
{
    /// <summary>
    /// View for one bank-details entry; its XAML binds to AddSupplierViewModel.
    /// </summary>
    public AddSupplierPage()
    {
        InitializeComponent();
    }
}
