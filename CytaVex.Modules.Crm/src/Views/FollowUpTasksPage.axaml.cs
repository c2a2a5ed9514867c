/*
 * Avalonia view for FollowUpTasksViewModel, with its layout defined in the paired markup file.
 */
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Crm.ViewModels;

namespace CytaVex.Apps.Module.Crm.Views;

public partial class FollowUpTasksPage : ReactiveUserControl<FollowUpTasksViewModel>
{
    public FollowUpTasksPage()
    {
        // Builds the controls from the markup before anything uses them.
        InitializeComponent();
    }
}
