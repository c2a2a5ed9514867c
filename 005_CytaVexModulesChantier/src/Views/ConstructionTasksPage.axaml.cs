using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.Models;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views;

public partial class ConstructionTasksPage : ReactiveUserControl<ConstructionTasksViewModel>
{
    /// <summary>
    /// Binds the ConstructionTasksViewModel type through ReactiveUserControl, so ViewModel is typed
    /// without casting.
    /// </summary>
    public ConstructionTasksPage()
    {
        // Loads the layout from the matching axaml file; controls exist only after this.
        InitializeComponent();
    }
}
