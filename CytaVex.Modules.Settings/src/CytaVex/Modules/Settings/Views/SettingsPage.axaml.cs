/*
 * Avalonia view typed to SettingsViewModel through ReactiveUI; its constructor only loads the
 * paired axaml markup.
 */
namespace CytaVex.Modules.Settings.Views;

using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels;

public partial class SettingsPage : ReactiveUserControl<SettingsViewModel>
{
    public SettingsPage()
    {
        this.InitializeComponent();
    }
}
