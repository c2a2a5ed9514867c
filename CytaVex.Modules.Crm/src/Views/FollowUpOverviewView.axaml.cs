/*
 * Code-behind of the follow-up overview, typed to its view model, which only loads its markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Crm.ViewModels;

namespace CytaVex.Apps.Module.Crm.Views;

public partial class FollowUpOverviewView : ReactiveUserControl<FollowUpOverviewViewModel>
{
    public FollowUpOverviewView()
    {
        InitializeComponent();
    }
}
