using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;

/// <summary>
/// All behaviour lives in the markup; ReactiveUserControl supplies the typed ViewModel property.
/// </summary>
public partial class ApartmentView : ReactiveUserControl<ApartmentViewModel>
{
}
