using CytaVex.Apps.Module.Crm.ViewModels;

using Avalonia.Controls;
using Avalonia.ReactiveUI;

namespace CytaVex.Apps.Module.Crm.Views;

public partial class CrmReportsPage : ReactiveUserControl<CrmReportsViewModel>
{
    /// <summary>
    /// Loads the AXAML; By_stage and By_stage_2 are null until this runs.
    /// </summary>
    public CrmReportsPage() => InitializeComponent();
}
