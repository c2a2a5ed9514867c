/*
 * Avalonia view whose ReactiveUserControl base types its view model as SiteWorksViewModel.
 */
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views;

public partial class SiteWorksView : ReactiveUserControl<SiteWorksViewModel>
{
    public SiteWorksView()
    {
        // Builds the controls declared in the paired markup file.
        InitializeComponent();
    }
}
