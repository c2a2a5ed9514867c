/*
 * Code-behind of the pipeline widget, typed to its view model, which only loads its markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Crm.ViewModels;

namespace CytaVex.Apps.Module.Crm.Views;

public partial class PipelineWidgetView : ReactiveUserControl<PipelineWidgetViewModel>
{
    public PipelineWidgetView()
    {
        InitializeComponent();
    }
}
