/*
 * Window for editing a user. The constructor that takes a user DTO builds an EditUsersViewModel
 * from it as the data context, and pointer and routed-event handlers let the window be dragged and
 * closed.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using cytaVex.Modules.Settings.ViewModels.Tabs.AddEditWindows.AddUsersViewModels;
using cytaVex.Users.Dto;
using ReactiveUI;
using Splat;
using System.Diagnostics.CodeAnalysis;

namespace cytaVex.Modules.Settings.Views.Tabs.Users;

public partial class EditUser : ReactiveWindow<EditUsersViewModel>, IScreen
{
    public EditUser()
    {
        InitializeComponent();
    }

    public EditUser(UserDto userDto)
    {
        InitializeComponent();
        // Set after InitializeComponent so the loaded controls bind to this view model.
        DataContext = new EditUsersViewModel(userDto, null);
    }

    /// <summary>
    /// Each read creates a new RoutingState.
    /// </summary>
    public RoutingState Router => new RoutingState();

    private void MoveWindow(object sender, PointerPressedEventArgs e)
    {
        // Hands the pointer press to the platform so the window moves with the pointer.
        BeginMoveDrag(e);
    }

    private void CloseWindow(object sender, RoutedEventArgs e)
    {
        ((Avalonia.Controls.Window)this.VisualRoot).Close();
    }
}
