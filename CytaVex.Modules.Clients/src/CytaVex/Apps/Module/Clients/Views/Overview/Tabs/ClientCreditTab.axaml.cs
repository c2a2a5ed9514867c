/*
 * Avalonia user control that does nothing beyond loading its XAML-defined layout.
 */
using Avalonia.Controls;

namespace CytaVex.Apps.Module.Clients.Views.Overview.Tabs;

public partial class ClientCreditTab : UserControl
{
    public ClientCreditTab()
    {
        InitializeComponent();
    }
}
