/*
 * Avalonia view whose ReactiveUserControl base types its ViewModel as CampaignsViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM;
using CytaVex.Apps.Module.Crm.ViewModels;

namespace CytaVex.Apps.Module.Crm.Views;

public partial class CampaignsPage : ReactiveUserControl<CampaignsViewModel>
{
    public CampaignsPage()
    {
        // Loads the paired AXAML markup.
        InitializeComponent();
    }
}
