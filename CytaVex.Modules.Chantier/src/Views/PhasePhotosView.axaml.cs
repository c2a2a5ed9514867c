using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views;

/// <summary>Side panel of a phase's progress photos: add with date and caption, delete.</summary>
public partial class PhasePhotosView : ReactiveUserControl<PhasePhotosViewModel>
{
    public PhasePhotosView()
    {
        InitializeComponent();
    }
}
