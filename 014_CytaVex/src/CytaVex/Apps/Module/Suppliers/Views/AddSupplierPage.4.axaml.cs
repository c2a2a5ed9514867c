using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Suppliers.ViewModels;

namespace CytaVex.Apps.Module.Suppliers.Views;

public partial class AddSupplierPage : ReactiveUserControl<AddSupplierViewModel>
{
}
