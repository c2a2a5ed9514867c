/*
 * Code-behind for an Avalonia control typed to AddEditCompanyViewModel through
 * ReactiveUserControl; its only work is loading the XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.CompanySettings;
using ReactiveUI;

namespace CytaVex.Modules.Settings.Views.Tabs.CompanySettingsTabs;

public partial class AddEditCompanyView : ReactiveUserControl<AddEditCompanyViewModel>
{
    /// <summary>
    /// Initialisiert eine neue Instanz der AddEditCompanyView-Klasse.
    /// </summary>
    public AddEditCompanyView()
    {
        // Loads the paired XAML markup; controls declared there cannot be used before this call.
        InitializeComponent();
    }
}
