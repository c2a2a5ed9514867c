/*
 * Fills the log list with the view model's audit logs once, when the control is constructed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.ReactiveUI;
using Avalonia.Svg;
using Avalonia.Threading;
using cytaVex.Modules.Settings.ViewModels.Tabs.LogsViewModels;
using cytaVex.Repositories.Authentication.Dto;
using System.Linq;
using Avalonia.Input;
using System.Reactive.Concurrency;
using Avalonia.Layout;
using Avalonia.Media;

namespace cytaVex.Modules.Settings.Views.Tabs.LogsTabs;

public partial class LogsTab : ReactiveUserControl<LogsViewModel>
{
    public LogsTab()
    {
        InitializeComponent();
        // The cast gives null when DataContext is unset or holds another type, and the list is
        // then left without items.
        ViewModel = DataContext as LogsViewModel;
        if (ViewModel != null)
        {
            // ToList copies the logs at this moment, so logs added to GetAuditLogs later do not
            // appear in the list.
            ListLogView.ItemsSource = ViewModel.GetAuditLogs.ToList();
        }

    }
}
