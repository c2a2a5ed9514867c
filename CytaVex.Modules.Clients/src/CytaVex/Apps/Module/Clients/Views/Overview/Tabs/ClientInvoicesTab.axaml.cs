/*
 * Avalonia ReactiveUI view for a client's invoices tab, typed to ClientInvoicesTabViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Clients.ViewModels.Overview.Tabs;

namespace CytaVex.Apps.Module.Clients.Views.Overview.Tabs;

public partial class ClientInvoicesTab : ReactiveUserControl<ClientInvoicesTabViewModel>
{
    public ClientInvoicesTab()
    {
        // Loads the paired AXAML markup, which builds this control's contents.
        InitializeComponent();
    }
}
