/*
 * Avalonia reactive user control typed to RolesTabViewModel; its constructor only loads its
 * markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.Roles;

namespace CytaVex.Modules.Settings.Views.Tabs.Roles;

public partial class RolesTabView : ReactiveUserControl<RolesTabViewModel>
{
    public RolesTabView()
    {
        // Builds the controls from the paired markup.
        InitializeComponent();
    }
}
