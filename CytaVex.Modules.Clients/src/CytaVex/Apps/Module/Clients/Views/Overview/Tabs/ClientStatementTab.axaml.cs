using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Clients.ViewModels.Overview.Tabs;

namespace CytaVex.Apps.Module.Clients.Views.Overview.Tabs;

/// <summary>
/// Client statement tab: totals header with the PDF button, an empty state
/// and one card per property listing its statement lines.
/// </summary>
public partial class ClientStatementTab : ReactiveUserControl<ClientStatementTabViewModel>
{
    public ClientStatementTab()
    {
        // Loads the markup. Without it the tab renders nothing and no bindings attach.
        InitializeComponent();
    }
}
