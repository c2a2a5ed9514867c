/*
 * Avalonia view whose DataContext is typed as OverviewTabViewModel; the constructor loads its
 * markup and subscribes to activation with no work.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview;
using ReactiveUI;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Documents;

public partial class DocumentTab : ReactiveUserControl<OverviewTabViewModel>
{
    public DocumentTab()
    {
        InitializeComponent();
        // The empty handler still registers the view with ReactiveUI's activation lifecycle.
        this.WhenActivated(disposables => { });

    }
}
