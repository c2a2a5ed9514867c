/*
 * Code-behind for the add/edit project view, typed to its view model; the constructor loads the
 * markup-defined layout.
 */
namespace CytaVex.Modules.Promotions.Views.AddEditProject;

using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels.AddEditProject;

public partial class AddEditProjectView : ReactiveUserControl<AddEditProjectViewModel>
{
    public AddEditProjectView()
    {
        InitializeComponent();
    }
}
