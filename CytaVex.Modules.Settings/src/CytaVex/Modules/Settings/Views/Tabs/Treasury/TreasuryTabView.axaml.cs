/*
 * Reactive view for the treasury settings tab, typed to its view model; construction only loads
 * its markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.Treasury;

namespace CytaVex.Modules.Settings.Views.Tabs.Treasury;

public partial class TreasuryTabView : ReactiveUserControl<TreasuryTabViewModel>
{
    public TreasuryTabView()
    {
        InitializeComponent();
    }
}
