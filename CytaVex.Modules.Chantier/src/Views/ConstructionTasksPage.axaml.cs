using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views;

public partial class ConstructionTasksPage : ReactiveUserControl<ConstructionTasksViewModel>
{
}
