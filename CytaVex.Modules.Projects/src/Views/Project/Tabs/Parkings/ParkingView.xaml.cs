using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using Avalonia.VisualTree;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Parkings;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Parkings;

public partial class ParkingView : ReactiveUserControl<ParkingViewModel>
{

}
