/*
 * Code-behind of the alerts widget, which only builds its declared control tree.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Home.ViewModels;

namespace CytaVex.Modules.Home.Views;

public partial class AlertsWidgetView : ReactiveUserControl<AlertsWidgetViewModel>
{
    public AlertsWidgetView()
    {
        InitializeComponent();
    }
}
