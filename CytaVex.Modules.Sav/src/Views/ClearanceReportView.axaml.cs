using Avalonia.ReactiveUI;
using CytaVex.Modules.Sav.ViewModels;

namespace CytaVex.Modules.Sav.Views;

/// <summary>The reserve clearance report panel: project, lot, period.</summary>
public partial class ClearanceReportView : ReactiveUserControl<ClearanceReportViewModel>
{
    public ClearanceReportView()
    {
        InitializeComponent();
    }
}
