using CytaVex.Apps.Module.Suppliers.ViewModels;
using Avalonia.ReactiveUI;

namespace CytaVex.Apps.Module.Suppliers.Views;

public partial class AddSupplierPage : ReactiveUserControl<AddSupplierViewModel>
{
}
