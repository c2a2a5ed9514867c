/*
 * Code-behind for the users tab: button clicks open modal Add, Edit, View and Delete user windows
 * owned by the desktop main window, and the view model's user list is reloaded after add, edit or
 * a confirmed delete. Each dialog method first checks that the application runs with a classic
 * desktop lifetime and otherwise returns without showing anything. Edit and View receive the
 * UserDto bound to the clicked row. The delete path is driven by a ReactiveUI interaction, whose
 * input becomes the dialog's data context and whose output is the dialog's result.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.ReactiveUI;
using cytaVex.apps.MVVM.Controls.ViewModels;
using cytaVex.apps.MVVM.Controls.Views;
using cytaVex.Modules.Settings.ViewModels.Tabs.AddEditWindows.AddUsersViewModels;
using cytaVex.Modules.Settings.ViewModels.Tabs.User;
using cytaVex.Modules.Settings.Views.Tabs.Users;
using cytaVex.Users.Dto;
using ReactiveUI;

namespace cytaVex.Modules.Settings.Views.Tabs.UserTabs;

public partial class UserTab : ReactiveUserControl<UserTabViewModel>
{
    public UserTab()
    {
        InitializeComponent();
        ViewModel = DataContext as UserTabViewModel;
    }

    private void AddNewUser_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        var btn = (Button)sender;
        DoShowAddUserDialogAsync();
    }

    private void EditUser_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // The button sits inside a row whose data context is the UserDto, so this cast throws if
        // the button is bound to anything else.
        var rowData = (UserDto)((Button)sender).DataContext;
        DoShowEditUserDialogAsync(rowData);
    }

    private void ViewUser_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        var rowData = (UserDto)((Button)sender).DataContext;
        DoShowViewUserDialogAsync(rowData);
    }

    private async Task DoShowAddUserDialogAsync()
    {
        var dialog = new AddUser
        {
            DataContext = new AddUsersViewModel(null)
        };

        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return;

        var mainWindow = desktop.MainWindow;
        var result = await dialog.ShowDialog<AddUsersViewModel>(mainWindow);

        // Reloads once the dialog closes, whatever it returned, so a cancelled add still refreshes
        // the list.
        ViewModel.LoadUsersData();
    }

    private async Task DoShowEditUserDialogAsync(UserDto userDto)
    {
        var dialog = new EditUser(userDto)
        {
            DataContext = new EditUsersViewModel(userDto, null)
        };

        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return;

        var mainWindow = desktop.MainWindow;
        var result = await dialog.ShowDialog<EditUsersViewModel>(mainWindow);

        ViewModel.LoadUsersData();
    }

    private async Task DoShowViewUserDialogAsync(UserDto userDto)
    {
        var dialog = new ViewUser(userDto);

        // Look up the main window to display the dialog as a child
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return; // not in desktop-mode?

        var mainWindow = desktop.MainWindow;
        // Viewing changes nothing, so no reload follows.
        var result = await dialog.ShowDialog<EditUsersViewModel>(mainWindow);
    }

    private async Task DoShowUserDeleteDialogAsync(IInteractionContext<DeleteWindowViewModel, DeleteWindowViewModel> interaction)
    {
        DeleteWindow dialog = new()
        {
            DataContext = interaction.Input
        };

        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return;

        var mainWindow = desktop.MainWindow;
        var result = await dialog.ShowDialog<DeleteWindowViewModel>(mainWindow!);
        // Hands the result back to the code awaiting the interaction; it is null if the window
        // closed without returning a value.
        interaction.SetOutput(result);

        // A null result or IsDeleted false leaves the list as it is.
        if (result?.IsDeleted == true)
        {
            ViewModel.LoadUsersData();
        }
    }
}
