using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;
using CR = Platform.UI.Controls.Cards;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;

public partial class ApartmentView : ReactiveUserControl<ApartmentViewModel>
{
}
