/*
 * Builds, in code, the visual parts of the dropdown lists in the advanced project search view.
 * Each row builder returns a two-row grid: a clickable, selection-styled item showing the entry's
 * Name, then a thin separator line. The panel builders return an empty StackPanel to hold those
 * rows. Spacing and corner values are looked up once through the service provider passed in by the
 * caller, while the separator brush stays a live resource reference.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.ReactiveUI;
using Avalonia.Xaml.Interactions.Custom;
using Avalonia.Xaml.Interactivity;
using CytaVex.Modules.Promotions.ViewModels;

namespace CytaVex.Modules.Promotions.Views;

public partial class AdvancedProjectSearch : ReactiveUserControl<AdvancedProjectSearchViewModel>
{
    private partial class DropdownRowTemplates
    {
        /// <summary>
        /// Builds a dropdown entry whose data context is expected to expose Name, IsSelected and
        /// SelectCommand. BuildSecondNameRow repeats this layout and must be kept in step with it.
        /// </summary>
        public static object? BuildNameRow(IServiceProvider serviceProvider)
        {
            // The 36-pixel row holds the item and the 1-pixel row holds the separator, so each
            // entry takes 37 pixels in height.
            var grid = new Grid
            {
                RowDefinitions = new RowDefinitions
                {
                    new RowDefinition(new GridLength(36.0, GridUnitType.Pixel)),
                    new RowDefinition(new GridLength(1.0, GridUnitType.Pixel))
                }
            };

            var itemBorder = new Border
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            grid.Children.Add(itemBorder);
            Grid.SetRow(itemBorder, 0);
            // Both classes are bound to the same flag, one negated with "!", so a boolean
            // IsSelected always puts exactly one of the two style classes on the border. Styles
            // can then target either state without a default fallback.
            itemBorder.BindClass("IsSelectedFromCombobox", new Binding("IsSelected"), null);
            itemBorder.BindClass("IsNotSelectedFromCombobox", new Binding("!IsSelected"), null);

            // The behavior is attached to the border rather than the text, so pressing anywhere in
            // the stretched 36-pixel area runs the bound SelectCommand, not just pressing on the
            // glyphs.
            var pressedBehavior = new ExecuteCommandOnPointerPressedBehavior();
            pressedBehavior.Bind(ExecuteCommandBehaviorBase.CommandProperty, new Binding("SelectCommand"));
            Interaction.GetBehaviors(itemBorder).Add(pressedBehavior);

            var nameText = new TextBlock();
            itemBorder.Child = nameText;
            nameText.Classes.Add("Field");
            nameText.Classes.Add("ComboboxText");
            nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
            // The pattern match leaves the default margin in place when the looked-up value is not
            // a Thickness.
            if (FindStaticResource(serviceProvider, "GapComfortableLeft") is Thickness textMargin)
                nameText.Margin = textMargin;

            var separator = new Border();
            grid.Children.Add(separator);
            Grid.SetRow(separator, 1);
            separator.HorizontalAlignment = HorizontalAlignment.Stretch;
            if (FindStaticResource(serviceProvider, "GapTightX") is Thickness separatorMargin)
                separator.Margin = separatorMargin;
            // A dynamic resource is used here, so the separator's color follows later changes to
            // that brush. The margins and corner radius, by contrast, are fixed at build time.
            separator.Bind(Border.BackgroundProperty, new DynamicResourceExtension("DefaultSepartorBrush"));
            // This height matches the 1-pixel grid row declared above, so the line fills its row
            // exactly.
            separator.Height = 1.0;
            if (FindStaticResource(serviceProvider, "CornerRadiusControl") is CornerRadius cornerRadius)
                separator.CornerRadius = cornerRadius;

            return grid;
        }

        /// <summary>
        /// Returns a new, empty vertical StackPanel on each call, which serves as the items panel
        /// for rows built by BuildNameRow.
        /// </summary>
        public static object? BuildNameRowsPanel(IServiceProvider serviceProvider)
        {
            return new StackPanel();
        }

        /// <summary>
        /// Produces the same grid, bindings and resource lookups as BuildNameRow, so it expects the
        /// same Name, IsSelected and SelectCommand members on its data context.
        /// </summary>
        public static object? BuildSecondNameRow(IServiceProvider serviceProvider)
        {
            var grid = new Grid
            {
                RowDefinitions = new RowDefinitions
                {
                    new RowDefinition(new GridLength(36.0, GridUnitType.Pixel)),
                    new RowDefinition(new GridLength(1.0, GridUnitType.Pixel))
                }
            };

            var itemBorder = new Border
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            grid.Children.Add(itemBorder);
            Grid.SetRow(itemBorder, 0);
            itemBorder.BindClass("IsSelectedFromCombobox", new Binding("IsSelected"), null);
            itemBorder.BindClass("IsNotSelectedFromCombobox", new Binding("!IsSelected"), null);

            var pressedBehavior = new ExecuteCommandOnPointerPressedBehavior();
            pressedBehavior.Bind(ExecuteCommandBehaviorBase.CommandProperty, new Binding("SelectCommand"));
            Interaction.GetBehaviors(itemBorder).Add(pressedBehavior);

            var nameText = new TextBlock();
            itemBorder.Child = nameText;
            nameText.Classes.Add("Field");
            nameText.Classes.Add("ComboboxText");
            nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
            if (FindStaticResource(serviceProvider, "GapComfortableLeft") is Thickness textMargin)
                nameText.Margin = textMargin;

            var separator = new Border();
            grid.Children.Add(separator);
            Grid.SetRow(separator, 1);
            separator.HorizontalAlignment = HorizontalAlignment.Stretch;
            if (FindStaticResource(serviceProvider, "GapTightX") is Thickness separatorMargin)
                separator.Margin = separatorMargin;
            separator.Bind(Border.BackgroundProperty, new DynamicResourceExtension("DefaultSepartorBrush"));
            separator.Height = 1.0;
            if (FindStaticResource(serviceProvider, "CornerRadiusControl") is CornerRadius cornerRadius)
                separator.CornerRadius = cornerRadius;

            return grid;
        }

        /// <summary>
        /// Returns a fresh, empty StackPanel for the rows built by BuildSecondNameRow.
        /// </summary>
        public static object? BuildSecondNameRowsPanel(IServiceProvider serviceProvider)
        {
            return new StackPanel();
        }

        /// <summary>
        /// Resolves a resource key against the context carried by serviceProvider, in the same way
        /// a StaticResource markup reference would. Callers type-check the result before using it.
        /// </summary>
        private static object? FindStaticResource(IServiceProvider serviceProvider, string key)
        {
            return new StaticResourceExtension(key).ProvideValue(serviceProvider);
        }
    }
}
