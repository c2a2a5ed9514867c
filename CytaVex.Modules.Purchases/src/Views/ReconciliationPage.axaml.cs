using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Modules.Purchases.ViewModels;

namespace CytaVex.Modules.Purchases.Views;

/// <summary>
/// Liste des factures fournisseur non rattachées à un bon de commande
/// (rapprochement). Rend le <see cref="ListPageShell"/> avec un
/// <see cref="EmptyState"/> en overlay.
/// </summary>
public partial class ReconciliationPage : ReactiveUserControl<ReconciliationViewModel>
{
    public ReconciliationPage()
    {
        // Builds the control tree from ReconciliationPage.axaml; it must run before any of its
        // controls are used.
        InitializeComponent();
    }
}
