/*
 * Code-behind for an Avalonia page whose view model type is CommissionsViewModel.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Sales.ViewModels;

namespace CytaVex.Modules.Sales.Views;

public partial class CommissionsPage : ReactiveUserControl<CommissionsViewModel>
{
    public CommissionsPage()
    {
        // Loads the control's XAML-defined layout before the page is used.
        InitializeComponent();
    }
}
