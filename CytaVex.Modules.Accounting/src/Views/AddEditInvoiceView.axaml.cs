using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

public partial class AddEditInvoiceView : ReactiveUserControl<CytaVex.Modules.Accounting.ViewModels.AddEditInvoiceViewModel>
{
}
