using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views;

/// <summary>Dashboard widget: progress of every construction site, lateness and next milestone.</summary>
public partial class ConstructionProgressWidgetView : ReactiveUserControl<ConstructionProgressWidgetViewModel>
{
    public ConstructionProgressWidgetView()
    {
        InitializeComponent();
    }
}
