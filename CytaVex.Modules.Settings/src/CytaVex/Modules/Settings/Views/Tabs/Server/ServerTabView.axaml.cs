/*
 * Avalonia user control whose view model is typed as ServerTabViewModel through
 * ReactiveUserControl.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.Server;

namespace CytaVex.Modules.Settings.Views.Tabs.Server;

public partial class ServerTabView : ReactiveUserControl<ServerTabViewModel>
{
    public ServerTabView()
    {
        // Loads the markup layout; it must run before any named control is used.
        InitializeComponent();
    }
}
