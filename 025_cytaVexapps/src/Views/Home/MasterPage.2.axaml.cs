using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using cytaVex.apps.ViewModels.Home;
using ReactiveUI;

namespace cytaVex.apps.Views.Home;

public partial class MasterPage : ReactiveWindow<MasterPageViewModel>, IScreen
{
}
