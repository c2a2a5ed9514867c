/*
 * Code-behind for an Avalonia user control typed to OverviewTabViewModel, which loads its XAML
 * layout when constructed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview;
using ReactiveUI;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Clients;

public partial class ProjectClientTab : ReactiveUserControl<OverviewTabViewModel>
{
    public ProjectClientTab()
    {
        InitializeComponent();
        // Registers an empty activation block, so nothing is bound or disposed when the view
        // activates.
        this.WhenActivated(disposables => { });
    }
}
