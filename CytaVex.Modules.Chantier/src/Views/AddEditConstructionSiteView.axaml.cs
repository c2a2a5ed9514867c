using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views;

/// <summary>Side panel that opens a standalone construction site.</summary>
public partial class AddEditConstructionSiteView : ReactiveUserControl<AddEditConstructionSiteViewModel>
{
    public AddEditConstructionSiteView()
    {
        InitializeComponent();
    }
}
