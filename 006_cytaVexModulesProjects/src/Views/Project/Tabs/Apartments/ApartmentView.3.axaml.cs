using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using cytaVex.apps.MVVM.Class.ModulesData.ClientManagement;
using cytaVex.apps.MVVM.SearchModel;
using cytaVex.Contracts.Enumerations;
using cytaVex.Core.Dtos;
using cytaVex.Core.Models.ProjectsEntities;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Apartments;
using cytaVex.Titel.Icons;
using ReactiveUI;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Apartments;

public partial class ApartmentView : ReactiveUserControl<ApartmentViewModel>
{
}
