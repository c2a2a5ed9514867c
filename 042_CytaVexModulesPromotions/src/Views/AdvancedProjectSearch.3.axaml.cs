using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels;

namespace CytaVex.Modules.Promotions.Views;

public partial class AdvancedProjectSearch : ReactiveUserControl<AdvancedProjectSearchViewModel>
{
}
