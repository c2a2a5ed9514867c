using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

public partial class AddEditInvoiceView : ReactiveUserControl<CytaVex.Modules.Accounting.ViewModels.AddEditInvoiceViewModel>
{
    public AddEditInvoiceView()
    {
        // Builds the controls from the paired markup; without this the view stays empty.
        AvaloniaXamlLoader.Load(this);
    }
}
