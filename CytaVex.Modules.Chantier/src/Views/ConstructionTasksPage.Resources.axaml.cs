/*
 * Registers two timeline converters and two code-built templates in this page's resources after
 * the XAML loads. Task labels become text blocks bound to each item's Label, and timeline items
 * are laid out in a horizontal stack panel whose spacing comes from the GapDefault resource when
 * one is found.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.Converters;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views;

public partial class ConstructionTasksPage : ReactiveUserControl<ConstructionTasksViewModel>
{
    public ConstructionTasksPage()
    {
        InitializeComponent();

        // Indexer assignment replaces any XAML entry with the same key.
        Resources["TimelineWidthConverter"] = new TimelineWidthConverter();
        Resources["TimelineOffsetConverter"] = new TimelineOffsetConverter();
        Resources["TaskLabelTemplate"] = CreateLabelTemplate();
        Resources["TimelinePanelTemplate"] = CreateTimelinePanelTemplate();
    }

    private static IDataTemplate CreateLabelTemplate()
    {
        // Typed on object, so any item is accepted; both parameters are ignored.
        return new FuncDataTemplate<object>((_, _) =>
        {
            var textBlock = new TextBlock();
            textBlock.Bind(TextBlock.TextProperty, new Binding("Label"));
            return textBlock;
        });
    }

    private ITemplate<Panel?> CreateTimelinePanelTemplate()
    {
        return new FuncTemplate<Panel?>(() =>
        {
            var panel = new StackPanel();
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            // Looked up when each panel is built; a missing or non-double GapDefault leaves the
            // default spacing.
            if (this.TryFindResource("GapDefault", out var gap) && gap is double spacing)
            {
                panel.SetValue(StackPanel.SpacingProperty, spacing, BindingPriority.Template);
            }
            return panel;
        });
    }
}
