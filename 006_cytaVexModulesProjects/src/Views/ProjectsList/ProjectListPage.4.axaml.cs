using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Avalonia.Markup.Xaml;
using cytaVex.Modules.Projects.ViewModels.ProjectsList;

namespace cytaVex.Modules.Projects.Views.ProjectsList;

public partial class ProjectListPage : ReactiveUserControl<ProjectListViewModel>
{
}
