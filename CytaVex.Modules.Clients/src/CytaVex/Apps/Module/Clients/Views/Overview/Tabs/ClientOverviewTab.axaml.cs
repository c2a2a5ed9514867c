/*
 * Avalonia user control with no code-behind logic; its layout comes from markup.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace CytaVex.Apps.Module.Clients.Views.Overview.Tabs;

public partial class ClientOverviewTab : UserControl
{
    public ClientOverviewTab()
    {
        // Builds the control tree from the paired XAML markup.
        InitializeComponent();
    }
}
