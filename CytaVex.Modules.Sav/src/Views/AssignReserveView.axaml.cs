using Avalonia.ReactiveUI;
using CytaVex.Modules.Sav.ViewModels;

namespace CytaVex.Modules.Sav.Views;

/// <summary>Assigning a reserve to a supplier or a team, with its planned date and cost.</summary>
public partial class AssignReserveView : ReactiveUserControl<AssignReserveViewModel>
{
    public AssignReserveView()
    {
        InitializeComponent();
    }
}
