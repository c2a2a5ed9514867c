/*
 * Avalonia code-behind for a reactive user control whose view model is typed as LogsViewModel.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.LogsViewModels;

namespace CytaVex.Modules.Settings.Views.Tabs.LogsTabs;

public partial class LogsTab : ReactiveUserControl<LogsViewModel>
{
    public LogsTab()
    {
        // Builds the control tree from the paired XAML markup.
        InitializeComponent();
    }
}
