using Avalonia.ReactiveUI;
using CytaVex.Modules.Purchases.ViewModels;

namespace CytaVex.Modules.Purchases.Views;

/// <summary>
/// Vue modale d'imputation d'une commande fournisseur.
/// </summary>
public partial class AllocateOrderView : ReactiveUserControl<AllocateOrderViewModel>
{
    public AllocateOrderView()
    {
        // Loads the XAML layout, whose reflection bindings resolve against DataContext.
        InitializeComponent();
    }
}
