using Avalonia.Controls;

using Avalonia.ReactiveUI;

using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

// UserControl root, so the control-level base is
// ReactiveUserControl<T>.
public partial class InvoicesPage : ReactiveUserControl<InvoicesViewModel>
{
    /// <summary>
    /// Loads the markup, whose compiled bindings expect an InvoicesViewModel DataContext.
    /// </summary>
    public InvoicesPage() => InitializeComponent();
}
