/*
 * Code-behind for the supplier overview view: on activation it answers the view model's
 * create-supplier interaction, and on each data-context change it copies the supplier's company
 * name into the view model's title.
 */
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.Module.Suppliers.ViewModels;
using ReactiveUI;

namespace CytaVex.Apps.Module.Suppliers.Views;

public partial class SupplierOverviewPage : ReactiveUserControl<SupplierOverviewViewModel>
{
    /// <summary>
    /// Holds the latest DataContext as this view model type; null when the context is missing or of
    /// another type.
    /// </summary>
    SupplierOverviewViewModel? vm;

    public SupplierOverviewPage()
    {
        InitializeComponent();
        ViewActivation.WhenActivatedWith(this, (vm, d) =>
        {
            d(vm.ShowCreateDialog.RegisterHandler(DoShowCreateDialogAsync));
        });
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        vm = DataContext as SupplierOverviewViewModel;
        // Leaves Title untouched when there is no view model or no supplier yet.
        if (vm?.Supplier is null)
            return;

        vm.Title = vm.Supplier.CompanyName;
    }

    private async Task DoShowCreateDialogAsync(IInteractionContext<AddSupplierViewModel, AddSupplierViewModel> interaction)
    {
        var view = new AddSupplierPage { DataContext = interaction.Input };
        _ = Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
    }
}
