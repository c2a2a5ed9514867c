/*
 * Code-behind for the Asurpro tab view, typed to AsurproTabViewModel; it only loads its markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.Asurpro;

namespace CytaVex.Modules.Settings.Views.Tabs.Asurpro;

public partial class AsurproTabView : ReactiveUserControl<AsurproTabViewModel>
{
    public AsurproTabView()
    {
        InitializeComponent();
    }
}
