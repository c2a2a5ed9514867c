using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.Ai;

namespace CytaVex.Modules.Settings.Views.Tabs.Ai;

public partial class LocalEngineTabView : ReactiveUserControl<LocalEngineTabViewModel>
{
}
