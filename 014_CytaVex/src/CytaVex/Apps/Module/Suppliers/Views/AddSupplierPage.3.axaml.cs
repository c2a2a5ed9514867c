using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Suppliers.ViewModels;

namespace CytaVex.Apps.Module.Suppliers.Views;

public partial class AddSupplierPage : ReactiveUserControl<AddSupplierViewModel>
{
}
