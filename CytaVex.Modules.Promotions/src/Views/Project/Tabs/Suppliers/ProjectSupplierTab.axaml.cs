using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels.Project;
using ReactiveUI;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Suppliers;

/// <summary>
/// Code-behind for the project Suppliers tab. No logic — every signal is
/// rendered from <see cref="CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Suppliers.ProjectSupplierTabViewModel"/>.
/// </summary>
public partial class ProjectSupplierTab : ReactiveUserControl<ProjectViewModel>
{
    public ProjectSupplierTab()
    {
        InitializeComponent();
        // Even an empty activation block makes ReactiveUI activate and deactivate the view model
        // along with this view.
        this.WhenActivated(disposables => { });
    }
}
