/*
 * Avalonia user control that shows an AddEditConstructionPhaseViewModel through ReactiveUI.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views;

public partial class AddEditConstructionPhaseView : ReactiveUserControl<AddEditConstructionPhaseViewModel>
{
    public AddEditConstructionPhaseView()
    {
        // Loads the paired XAML layout, so its named controls exist only after this call.
        InitializeComponent();
    }
}
