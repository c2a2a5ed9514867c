/*
 * Avalonia ReactiveUI user control typed to UserTabViewModel, whose constructor only loads its
 * markup layout.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.User;
using ReactiveUI;

namespace CytaVex.Modules.Settings.Views.Tabs.UserTabs;

/// <summary>
/// Interaction logic for UserTab.axaml
/// </summary>
public partial class UserTab : ReactiveUserControl<UserTabViewModel>
{
    public UserTab()
    {
        // Named controls from the markup are not available until this call completes.
        InitializeComponent();
    }
}
