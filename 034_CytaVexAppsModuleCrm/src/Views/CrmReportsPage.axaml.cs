using Avalonia.ReactiveUI;

namespace CytaVex.Apps.Module.Crm.Views;
public partial class CrmReportsPage : ReactiveUserControl<ViewModels.CrmReportsViewModel>
{
    public CrmReportsPage()
    {
        // Builds the visual tree from the paired AXAML file before anything else.
        InitializeComponent();
    }
}
