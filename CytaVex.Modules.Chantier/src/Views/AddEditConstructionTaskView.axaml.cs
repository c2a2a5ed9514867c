using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views;

/// <summary>Side panel that creates or edits a site task: phase, assignee or supplier, dates and blockers.</summary>
public partial class AddEditConstructionTaskView : ReactiveUserControl<AddEditConstructionTaskViewModel>
{
    public AddEditConstructionTaskView()
    {
        InitializeComponent();
    }
}
