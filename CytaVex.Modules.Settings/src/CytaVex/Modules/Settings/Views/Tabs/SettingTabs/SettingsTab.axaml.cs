using System;
using System.Threading.Tasks;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Modules.Settings.ViewModels.Tabs.Setting;
using ReactiveUI;

namespace CytaVex.Modules.Settings.Views.Tabs.SettingTabs;

public partial class SettingsTab : ReactiveUserControl<SettingsTabViewModel>
{
    // check xaml file to verify viewmodel, result in error if the data context is different from the defined view model
    // ReSharper disable once PrivateFieldCanBeConvertedToLocalVariable
    private SettingsTabViewModel _viewModel;

    /// <summary>
    /// Initializes SettingsTab and registers the delete confirmation handler once when the view becomes active.
    /// </summary>
    public SettingsTab()
    {
        InitializeComponent();

        // Runs on every activation; the handler passed to d is disposed on deactivation, so
        // registrations never stack.
        this.WhenActivated(d =>
        {
            // Re-read on each activation so a replaced DataContext is picked up.
            _viewModel = DataContext as SettingsTabViewModel
                         ?? throw new InvalidOperationException("DataContext is not set or is not of type SettingsTabViewModel.");

            // Register the dialog interaction while the view is active.
            d(_viewModel.ShowSettingDeleteDialog.RegisterHandler(DoShowDeleteDialogAsync));
        });
    }


    /// <summary>
    /// Presents the destination window as a modal dialog, passing the interaction context in and returning the output.
    /// </summary>
    private async Task DoShowDeleteDialogAsync(
        IInteractionContext<ConfirmationViewModel, ConfirmationViewModel> interaction)
    {
        // Create the destination window and hand the context in.
        var dialog = new ConfirmationWindow
        {
            DataContext = interaction.Input
        };

        var lifetime = Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;

        // Without a desktop lifetime there is no owner window, so no dialog is shown and no output
        // is set.
        if (lifetime == null)
            return;

        // Modal to the main window; the awaited value is whatever the dialog closes with, and null
        // if it closes without a result.
        var result = await dialog.ShowDialog<ConfirmationViewModel>(lifetime.MainWindow);

        // Send the output back to the interaction.
        interaction.SetOutput(result);
    }
}
