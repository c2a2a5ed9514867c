/*
 * Reactive view for the AI settings tab, typed to its view model; construction only loads its
 * markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.Ai;

namespace CytaVex.Modules.Settings.Views.Tabs.AiSettings;

public partial class AiSettingsTabView : ReactiveUserControl<AiSettingsTabViewModel>
{
    public AiSettingsTabView()
    {
        InitializeComponent();
    }
}
