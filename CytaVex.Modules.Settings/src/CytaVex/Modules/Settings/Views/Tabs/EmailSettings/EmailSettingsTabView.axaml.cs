/*
 * Code-behind for the email settings tab, typed to EmailSettingsTabViewModel so ReactiveUI can
 * bind this view to that view model.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using CytaVex.Modules.Settings.ViewModels.Tabs.EmailSettings;
using Avalonia.ReactiveUI;
using ReactiveUI;

namespace CytaVex.Modules.Settings.Views.Tabs.EmailSettings;

public partial class EmailSettingsTabView : ReactiveUserControl<EmailSettingsTabViewModel>
{
    public EmailSettingsTabView()
    {
        // Builds the control tree from the matching XAML markup, so it must run before named
        // controls are used.
        InitializeComponent();
    }
}
