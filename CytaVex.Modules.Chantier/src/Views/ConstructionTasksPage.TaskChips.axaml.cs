/*
 * Builds, in code, a horizontal row of three chip borders whose colors, text and visibility come
 * from bindings with no source, so they resolve against the data context the panel inherits. The
 * priority and subcontractor chips hide through boolean bindings, while the status chip has no
 * visibility binding. All color bindings share one converter resource, looked up once.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views;

public partial class ConstructionTasksPage : ReactiveUserControl<ConstructionTasksViewModel>
{
    private Control BuildTaskChips(IServiceProvider serviceProvider)
    {
        // If the resource is missing or not an IValueConverter, this is null and the color
        // bindings pass the key values through without conversion.
        var keyToBrush = this.FindResource("KeyToBrush") as IValueConverter;

        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        // Spacing is only set when the resource exists and holds a double; otherwise the panel
        // keeps its default.
        if (this.TryFindResource("GapTight", out var gap) && gap is double spacing)
        {
            panel.Spacing = spacing;
        }

        // Status chip
        var statusChip = new Border();
        panel.Children.Add(statusChip);
        statusChip.Classes.Add("Chip");
        statusChip.Bind(Border.BackgroundProperty, new Binding("AccentBgKey") { Converter = keyToBrush });
        var statusText = new TextBlock();
        statusChip.Child = statusText;
        statusText.Bind(TextBlock.ForegroundProperty, new Binding("AccentFgKey") { Converter = keyToBrush });
        statusText.Bind(TextBlock.TextProperty, new Binding("StatusLabel"));

        // Priority chip
        var priorityChip = new Border();
        panel.Children.Add(priorityChip);
        priorityChip.Classes.Add("Chip");
        priorityChip.Bind(Visual.IsVisibleProperty, new Binding("IsHighPriority"));
        priorityChip.Bind(Border.BackgroundProperty, new Binding("PriorityBgKey") { Converter = keyToBrush });
        var priorityText = new TextBlock();
        priorityChip.Child = priorityText;
        priorityText.Bind(TextBlock.ForegroundProperty, new Binding("PriorityFgKey") { Converter = keyToBrush });
        priorityText.Bind(TextBlock.TextProperty, new Binding("PriorityLabel"));

        // Subcontractor chip
        var subcontractChip = new Border();
        panel.Children.Add(subcontractChip);
        subcontractChip.Classes.Add("Chip");
        subcontractChip.Bind(Visual.IsVisibleProperty, new Binding("IsSubcontracted"));
        var subcontractText = new TextBlock();
        subcontractChip.Child = subcontractText;
        // A dynamic resource binding lets the brush follow later resource changes, such as a theme
        // switch.
        subcontractText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("GrayBrush2"));
        // The localize extension may yield a binding, kept live, or a plain value, set once as
        // text; a null result leaves the text null.
        var executorText = new LanguageLocalizeExtension("TaskExecutorSupplier").ProvideValue(serviceProvider);
        if (executorText is IBinding executorBinding)
        {
            subcontractText.Bind(TextBlock.TextProperty, executorBinding);
        }
        else
        {
            subcontractText.Text = executorText?.ToString();
        }

        return panel;
    }
}
