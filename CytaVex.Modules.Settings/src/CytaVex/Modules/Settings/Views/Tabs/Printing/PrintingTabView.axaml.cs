/*
 * Avalonia user control typed to PrintingTabViewModel for ReactiveUI bindings.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.Printing;

namespace CytaVex.Modules.Settings.Views.Tabs.Printing;

public partial class PrintingTabView : ReactiveUserControl<PrintingTabViewModel>
{
    public PrintingTabView()
    {
        // Loads the paired markup; without it the control stays empty.
        InitializeComponent();
    }
}
