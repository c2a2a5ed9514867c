using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using CytaVex.Apps.Module.Suppliers.ViewModels.Overview;

namespace CytaVex.Apps.Module.Suppliers.Views.Overview;

/// <summary>
/// Interaction logic for SupplierOverviewTab.axaml
/// </summary>
public partial class SupplierOverviewTab : ReactiveUserControl<SupplierOverviewTabViewModel>
{
    public SupplierOverviewTab()
    {
        // Loads the AXAML layout before activation hooks are registered.
        InitializeComponent();
        // Subscriptions added to disposables here are disposed when the view deactivates, so
        // per-activation bindings belong inside this block.
        this.WhenActivated(disposables =>
        {
        });
    }
}
