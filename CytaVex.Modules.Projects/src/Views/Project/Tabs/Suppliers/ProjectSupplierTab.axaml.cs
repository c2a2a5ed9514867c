/*
 * Avalonia user control for a project's supplier tab, typed to a ProjectViewModel, with its layout
 * loaded from XAML.
 */
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Suppliers;

public class ProjectSupplierTab : ReactiveUserControl<ViewModels.Project.ProjectViewModel>
{
    public ProjectSupplierTab()
    {
        InitializeComponent();
        this.WhenActivated(disposables => {
        });
    }

    /// <summary>
    /// Passing false skips the XAML load and leaves the control without its markup content.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
