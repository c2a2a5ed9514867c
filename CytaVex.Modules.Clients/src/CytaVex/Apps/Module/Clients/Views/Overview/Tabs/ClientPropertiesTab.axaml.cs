/*
 * Avalonia user control whose constructor only builds the layout from its paired markup.
 */
using Avalonia.Controls;
using CytaVex.Apps.MVVM.ViewModels;

namespace CytaVex.Apps.Module.Clients.Views.Overview.Tabs;

public partial class ClientPropertiesTab : UserControl
{
    public ClientPropertiesTab()
    {
        InitializeComponent();
    }
}
