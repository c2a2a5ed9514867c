using Avalonia.Controls;
using Avalonia.ReactiveUI;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Locals;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Locals;

public partial class LocalView : ReactiveUserControl<LocalViewModel>
{
}
