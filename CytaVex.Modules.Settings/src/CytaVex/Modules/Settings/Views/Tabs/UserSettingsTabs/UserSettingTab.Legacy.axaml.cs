/*
 * Drives the show/hide eye controls for the password and confirm-password boxes of a user settings
 * tab. Each box has a pair of eye images. Tapping one flips the box's RevealPassword and swaps
 * which image is visible, but only when the box holds text. The constructor loads the markup and
 * takes the view model from DataContext. Each data context change also stores that context
 * separately as a SettingsViewModel.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using cytaVex.Modules.Settings.ViewModels;
using cytaVex.Modules.Settings.ViewModels.Tabs.UserSettings;

namespace cytaVex.Modules.Settings.Views.Tabs.UserSettingsTabs;

public partial class UserSettingTab : ReactiveUserControl<UserSettingsTabViewModel>
{
    /// <summary>
    /// The tap handlers read these images and text boxes directly, so they must be set before any
    /// tap.
    /// </summary>
    private Image CloseEye;
    private Image ConfirmCloseEye;
    private Image ConfirmopenEye;
    private TextBox ConfirmPasswordEntry;
    private Image openEye;
    private TextBox PasswordEntry;
    /// <summary>
    /// Holds DataContext cast to SettingsViewModel. The as-cast leaves it null when the context is
    /// any other type.
    /// </summary>
    private SettingsViewModel vm;

    public UserSettingTab()
    {
        InitializeComponent();
        var vm = ViewModel;
        // The as-cast gives null when DataContext is not a UserSettingsTabViewModel.
        ViewModel = DataContext as UserSettingsTabViewModel;
    }


    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        vm = DataContext as SettingsViewModel;
    }


    private void Eye_Tapped(object sender, RoutedEventArgs e)
    {
        // With null or empty text nothing changes, so both the reveal state and the eye icons stay
        // as they are.
        var passValue = PasswordEntry.Text;
        if (passValue != null && passValue != "")
        {
            // RevealPassword is flipped rather than set, so the result depends on its state before
            // the tap.
            PasswordEntry.RevealPassword = !PasswordEntry.RevealPassword;
            CloseEye.IsVisible = false;
            openEye.IsVisible = true;
        }
    }

    private void Hide_Password(object sender, RoutedEventArgs e)
    {
        var passValue = PasswordEntry.Text;
        if (passValue != null && passValue != "")
        {
            // Same check and flip as Eye_Tapped, but it brings back the closed-eye icon and hides
            // the open one.
            PasswordEntry.RevealPassword = !PasswordEntry.RevealPassword;
            CloseEye.IsVisible = true;
            openEye.IsVisible = false;
        }
    }


    private void ConfirmEye_Tapped(object sender, RoutedEventArgs e)
    {
        // Repeats the main field's logic on the confirmation box and its own eye pair, so the two
        // boxes toggle independently.
        var passValue = ConfirmPasswordEntry.Text;
        if (passValue != null && passValue != "")
        {
            ConfirmPasswordEntry.RevealPassword = !ConfirmPasswordEntry.RevealPassword;
            ConfirmCloseEye.IsVisible = false;
            ConfirmopenEye.IsVisible = true;
        }
    }

    private void ConfirmHide_Password(object sender, RoutedEventArgs e)
    {
        var passValue = ConfirmPasswordEntry.Text;
        if (passValue != null && passValue != "")
        {
            ConfirmPasswordEntry.RevealPassword = !ConfirmPasswordEntry.RevealPassword;
            ConfirmCloseEye.IsVisible = true;
            ConfirmopenEye.IsVisible = false;
        }
    }
}
