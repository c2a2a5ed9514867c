using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views;

/// <summary>Side panel of a works reception: provisional or final, scope, date and the minutes it rests on.</summary>
public partial class AddEditReceptionView : ReactiveUserControl<AddEditReceptionViewModel>
{
    public AddEditReceptionView()
    {
        InitializeComponent();
    }
}
