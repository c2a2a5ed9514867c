/*
 * Builds a day-group block for a timeline in code. It has a header row, with a label on the left,
 * a faint rule stretching across the middle and a count chip on the right, followed by a list of
 * that day's entries. All content comes from bindings to Header, CountText and Entries on the data
 * context. Spacing and corner values are read once through the caller's service provider, while
 * the brushes track their resources.
 */
namespace CytaVex.Apps.Module.Crm.Views;

using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Crm.Models;
using CytaVex.Apps.Module.Crm.ViewModels;

public partial class PartyActivityView : ReactiveUserControl<PartyActivityViewModel>
{
    private partial class TimelineTemplates
    {
        /// <summary>
        /// Each call builds a new tree, so every group rendered by the template gets its own
        /// controls.
        /// </summary>
        public static object BuildDayGroup(IServiceProvider serviceProvider)
        {
            var root = new StackPanel
            {
                Margin = StaticResource<Thickness>(serviceProvider, "GapTightBottom")
            };

            var headerGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                Margin = StaticResource<Thickness>(serviceProvider, "GapDefaultY")
            };
            root.Children.Add(headerGrid);

            var header = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(header, 0);
            header.Bind(TextBlock.TextProperty, new Binding("Header"));
            header.Classes.Add("Meta");
            headerGrid.Children.Add(header);

            var separator = new Border
            {
                Height = 1d,
                Margin = StaticResource<Thickness>(serviceProvider, "GapDefaultX"),
                VerticalAlignment = VerticalAlignment.Center,
                Opacity = 0.18
            };
            Grid.SetColumn(separator, 1);
            // Binding to the resource observable rather than reading the brush once lets the
            // background follow later changes to that resource, such as a theme switch.
            separator.Bind(Border.BackgroundProperty, separator.GetResourceObservable("DefaultForegroundBrush"));
            headerGrid.Children.Add(separator);

            var countChip = new Border
            {
                CornerRadius = StaticResource<CornerRadius>(serviceProvider, "CornerRadiusControl"),
                Padding = StaticResource<Thickness>(serviceProvider, "PaddingChip"),
                Opacity = 0.75
            };
            Grid.SetColumn(countChip, 2);
            countChip.Bind(Border.BackgroundProperty, countChip.GetResourceObservable("ControlBackgroundBrush"));
            headerGrid.Children.Add(countChip);

            var countText = new TextBlock();
            countText.Bind(TextBlock.TextProperty, new Binding("CountText"));
            countText.Classes.Add("Micro");
            countChip.Child = countText;

            var entries = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<PartyInteractionModel>((_, _) => (Control)BuildInteractionItem(serviceProvider))
            };
            entries.Bind(ItemsControl.ItemsSourceProperty, new Binding("Entries"));
            root.Children.Add(entries);

            return root;
        }

        /// <summary>
        /// The key is resolved at build time through StaticResourceExtension. The cast throws if
        /// the resource found is not of type T.
        /// </summary>
        private static T StaticResource<T>(IServiceProvider serviceProvider, string key)
        {
            return (T)new StaticResourceExtension(key).ProvideValue(serviceProvider)!;
        }
    }
}
