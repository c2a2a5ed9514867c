/*
 * Code-behind for a window bound to AddUsersViewModel that also serves as a routing screen, with
 * handlers that let a pointer press drag the window and a routed event close it.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using cytaVex.Modules.Settings.ViewModels.Tabs.AddEditWindows.AddUsersViewModels;
using ReactiveUI;

namespace cytaVex.Modules.Settings.Views.Tabs.Users;

public partial class AddUser : ReactiveWindow<AddUsersViewModel>, IScreen
{
    /// <summary>
    /// Each read of the property builds a new RoutingState.
    /// </summary>
    public RoutingState Router => new RoutingState(); // Required for IScreen
    public AddUser()
    {
        InitializeComponent();
    }
    private void MoveWindow(object sender, PointerPressedEventArgs e)
    {
        // Starts a system move of the window, driven by the pressed pointer.
        BeginMoveDrag(e);
    }
    /// <summary>
    /// Closes the window found as this control's visual root.
    /// </summary>
    private void CloseWindow(object sender, RoutedEventArgs e)
    {
        ((Window)this.VisualRoot).Close();
    }
}
