/*
 * Avalonia user control whose typed ViewModel property, supplied by ReactiveUserControl, holds an
 * AddEditReserveViewModel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using CytaVex.Modules.Sav.ViewModels;
using Avalonia.ReactiveUI;

namespace CytaVex.Modules.Sav.Views;

public partial class AddEditReserveView : ReactiveUserControl<AddEditReserveViewModel>
{
    public AddEditReserveView()
    {
        // Loads the layout from the paired XAML markup.
        InitializeComponent();
    }
}
