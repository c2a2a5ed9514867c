/*
 * Avalonia code-behind for a user control typed to UserAddEditViewModel via ReactiveUserControl;
 * its constructor just loads the markup.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.User;

namespace CytaVex.Modules.Settings.Views.Tabs.UserTabs;

public partial class UserAddEditView : ReactiveUserControl<UserAddEditViewModel>
{
    public UserAddEditView()
    {
        // Builds the control tree from the paired markup, so named controls exist only after this
        // call.
        InitializeComponent();
    }
}
