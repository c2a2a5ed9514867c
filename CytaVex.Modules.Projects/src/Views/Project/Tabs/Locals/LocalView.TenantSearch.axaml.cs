/*
 * Handles a click on a searched client entry by waiting briefly, then hiding the TenantSerach
 * panel.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.ReactiveUI;
using System;
using System.Threading.Tasks;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Locals;
using cytaVex.apps.DesktopUX;
using Avalonia;
using Avalonia.Layout;
using Avalonia.Media;
using static Avalonia.LogicalTree.LogicalExtensions;
using static System.Net.Mime.MediaTypeNames;
using static Avalonia.LogicalTree.LogicalExtensions;
using Avalonia.Media.Imaging;
using Avalonia.VisualTree;
using Avalonia.Layout;
using System.Threading.Tasks;
using System;
using StackPanel = Avalonia.Controls.StackPanel;
using ComboBox = Avalonia.Controls.ComboBox;
using static Avalonia.LogicalTree.LogicalExtensions;
using cytaVex.Core.ServiceHelper;
using AutoMapper;
using cytaVex.Core.DTO.Projects;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Locals;

public partial class LocalView : ReactiveUserControl<LocalViewModel>
{
    /// <summary>
    /// Event handlers must be async void, so the caller does not wait for the delay and the click
    /// returns at once.
    /// </summary>
    private async void OnSearchedClientSelectClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Awaiting does not block the UI thread, and execution resumes on the UI thread afterward.
        await Task.Delay(300);
        // This only hides the panel and does not clear it.
        TenantSerach.IsVisible = false;
    }
}
