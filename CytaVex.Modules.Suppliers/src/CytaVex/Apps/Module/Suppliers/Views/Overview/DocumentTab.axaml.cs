/*
 * A ReactiveUserControl typed to SupplierOverviewViewModel; its constructor only loads its paired
 * XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Suppliers.ViewModels;

namespace CytaVex.Apps.Module.Suppliers.Views.Overview;

public partial class DocumentTab : ReactiveUserControl<SupplierOverviewViewModel>
{
    public DocumentTab()
    {
        // Builds the controls from the matching .axaml file, so it must run before any
        // XAML-defined control is used.
        InitializeComponent();
    }
}
