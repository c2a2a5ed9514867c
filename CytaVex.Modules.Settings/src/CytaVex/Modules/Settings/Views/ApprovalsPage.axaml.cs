/*
 * Avalonia view whose ViewModel is typed as ApprovalsViewModel through ReactiveUI.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels;

namespace CytaVex.Modules.Settings.Views;

public partial class ApprovalsPage : ReactiveUserControl<ApprovalsViewModel>
{
    public ApprovalsPage()
    {
        // Loads the paired markup layout.
        InitializeComponent();
    }
}
