/*
 * Avalonia code-behind for a tab bound to SupplierOverviewTabViewModel. It loads its XAML,
 * registers an empty activation block, and stores the current DataContext in a field each time the
 * DataContext changes.
 */
using Avalonia.Controls;
using cytaVex.apps.Module.Suppliers.ViewModels.Overview;
using Avalonia.ReactiveUI;
using ReactiveUI;
using System;
using System.Reactive.Disposables;

namespace cytaVex.apps.Module.Suppliers.Views.Overview;

public partial class SupplierProjectTab : ReactiveUserControl<SupplierOverviewTabViewModel>
{
    private SupplierOverviewTabViewModel vm;
    /// <summary>
    /// Initializes a new instance of the <see cref="SupplierProjectTab"/> class.
    /// </summary>
    public SupplierProjectTab()
    {
        InitializeComponent();
        this.WhenActivated(disposables => { });
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // The as cast leaves vm null when the DataContext is cleared or has another type.
        vm = DataContext as SupplierOverviewTabViewModel;
    }
}
