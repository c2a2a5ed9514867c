using Avalonia.Controls;

namespace CytaVex.Apps.Module.Clients.Views.Overview.Tabs;

/// <summary>
/// The Transactions tab of the client record.
/// </summary>
public partial class ClientTransactionsTab : UserControl
{
    public ClientTransactionsTab()
    {
        InitializeComponent();
    }
}
