/*
 * Avalonia view typed to the deal overview view model; its constructor only loads the markup.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Crm.ViewModels;

namespace CytaVex.Apps.Module.Crm.Views;

public partial class DealOverviewView : ReactiveUserControl<DealOverviewViewModel>
{
    public DealOverviewView()
    {
        // Builds the control tree from the paired AXAML file.
        InitializeComponent();
    }
}
