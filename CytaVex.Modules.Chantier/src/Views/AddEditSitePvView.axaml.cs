using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views;

/// <summary>Side panel of site meeting minutes: date, subject, attendees and points.</summary>
public partial class AddEditSitePvView : ReactiveUserControl<AddEditSitePvViewModel>
{
    public AddEditSitePvView()
    {
        InitializeComponent();
    }
}
