using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.Ai;
using ReactiveUI;

namespace CytaVex.Modules.Settings.Views.Tabs.Ai;

public partial class LocalEngineTabView : ReactiveUserControl<LocalEngineTabViewModel>
{
}
