/*
 * Builds, in code, the visual tree for one list item row: a two-row grid with a clickable border
 * holding the item's name and a one-pixel separator beneath it. Bindings resolve against the row's
 * data context (IsSelected, SelectCommand, Name), and the style resources are resolved through the
 * supplied service provider.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using Avalonia.Xaml.Interactions.Custom;
using Avalonia.Xaml.Interactivity;
using CytaVex.Modules.Promotions.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Promotions.Views;

public partial class AdvancedProjectSearch : ReactiveUserControl<AdvancedProjectSearchViewModel>
{
    private partial class DropdownRowTemplates
    {
        public static object BuildDropdownRow(IServiceProvider serviceProvider)
        {
            // Top row is a fixed 36-pixel item area; bottom row is a 1-pixel separator line.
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
            // The two classes are bound to IsSelected and its negation, so exactly one applies at
            // a time and styles can target either state.
            itemBorder.BindClass("IsSelectedFromCombobox", new Binding("IsSelected"), null);
            itemBorder.BindClass("IsNotSelectedFromCombobox", new Binding("!IsSelected"), null);

            // A pointer press anywhere on the border runs the data context's SelectCommand.
            var selectBehavior = new ExecuteCommandOnPointerPressedBehavior();
            selectBehavior.Bind(ExecuteCommandBehaviorBase.CommandProperty, new Binding("SelectCommand"));
            Interaction.GetBehaviors(itemBorder).Add(selectBehavior);

            var nameText = new TextBlock();
            itemBorder.Child = nameText;
            nameText.Classes.Add("Field");
            nameText.Classes.Add("ComboboxText");
            nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
            // If the resource is not a Thickness, the margin keeps its default.
            if (FindStaticResource(serviceProvider, "GapComfortableLeft") is Thickness nameMargin)
                nameText.Margin = nameMargin;

            var separator = new Border();
            grid.Children.Add(separator);
            Grid.SetRow(separator, 1);
            separator.HorizontalAlignment = HorizontalAlignment.Stretch;
            if (FindStaticResource(serviceProvider, "GapTightX") is Thickness separatorMargin)
                separator.Margin = separatorMargin;
            // A dynamic resource is used so the brush follows later changes to that resource.
            separator.Bind(Border.BackgroundProperty,
                new DynamicResourceExtension("DefaultSepartorBrush").ProvideValue(serviceProvider));
            separator.Height = 1.0;
            if (FindStaticResource(serviceProvider, "CornerRadiusControl") is CornerRadius cornerRadius)
                separator.CornerRadius = cornerRadius;

            return grid;
        }

        /// <summary>
        /// Resolves a resource once, at build time; callers type-check the returned object.
        /// </summary>
        private static object? FindStaticResource(IServiceProvider serviceProvider, string key) =>
            new StaticResourceExtension(key).ProvideValue(serviceProvider);
    }
}
