using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.ViewModels;
using CytaVex.Visuals;

namespace CytaVex.Modules.Chantier.Views;

public partial class ConstructionTasksPage : ReactiveUserControl<ConstructionTasksViewModel>
{
    /// <summary>
    /// InitializeComponent loads the XAML layout; bindings and named elements exist only after it
    /// runs.
    /// </summary>
    public ConstructionTasksPage() {
        InitializeComponent();
    }
}
