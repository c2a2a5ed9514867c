/*
 * Avalonia view typed to AdHocDueViewModel through ReactiveUserControl; its constructor loads the
 * paired markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Purchases.ViewModels;

namespace CytaVex.Modules.Purchases.Views;

public partial class AdHocDueView : ReactiveUserControl<AdHocDueViewModel>
{
    public AdHocDueView()
    {
        InitializeComponent();
    }
}
