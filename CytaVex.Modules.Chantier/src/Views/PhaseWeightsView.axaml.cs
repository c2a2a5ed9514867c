/*
 * Avalonia user control that shows a PhaseWeightsViewModel through ReactiveUI's typed view base.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views;

public partial class PhaseWeightsView : ReactiveUserControl<PhaseWeightsViewModel>
{
    public PhaseWeightsView()
    {
        // Builds the controls declared in the paired XAML markup.
        InitializeComponent();
    }
}
