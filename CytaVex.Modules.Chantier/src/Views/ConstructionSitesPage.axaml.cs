using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Chantier.Views;

/// <summary>
/// List page for construction sites, using the shared
/// <c>ListPageShell</c> for header / toolbar / pager-footer
/// chrome around a spinner-aware empty state and the
/// DataGrid.
/// </summary>
public partial class ConstructionSitesPage : ReactiveUserControl<ConstructionSitesViewModel>
{
    public ConstructionSitesPage()
    {
        // Loads the XAML; its bindings are uncompiled, so misspelled view-model property names
        // fail only at runtime.
        InitializeComponent();
    }
}
