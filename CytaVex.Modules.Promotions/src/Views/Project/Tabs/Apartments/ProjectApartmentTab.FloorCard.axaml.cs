/*
 * Builds in code the Avalonia visual tree for one floor card. The card is a fixed-width border
 * whose ItemsControl binds to the floor's Units and lays out each PlanUnit as a clickable tile in
 * a wrap panel. Style values are looked up as static resources through the given service provider.
 * Each tile's colours come from Status through one shared converter resource, and clicking a tile
 * runs the enclosing user control's OpenUnitCommand with that unit's Dto.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CytaVex.Modules.Promotions.Models;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;

partial class ProjectApartmentTab
{
    private partial class FloorCardTemplates
    {
        public static object BuildFloorCard(IServiceProvider sp)
        {
            var card = new Border
            {
                Width = 200,
                MinHeight = 44
            };
            card.SetValue(Decorator.PaddingProperty, FindStaticResource(sp, "PaddingTight"));
            card.SetValue(Border.CornerRadiusProperty, FindStaticResource(sp, "CornerRadiusControl"));
            card.SetValue(Border.BorderThicknessProperty, FindStaticResource(sp, "BorderThin"));
            // A dynamic resource keeps following theme changes at runtime, unlike the static
            // lookups above, which resolve once when the card is built.
            card.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("CardBorderBrush").ProvideValue(sp));

            var units = new ItemsControl();
            card.Child = units;
            units.Bind(ItemsControl.ItemsSourceProperty, new Binding("Units"));
            // These lambdas capture sp, so the panel and each tile are built later, when the
            // ItemsControl realizes them, with the same provider.
            units.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)BuildUnitWrapPanel(sp));
            // The unit and scope arguments go unused; the tile reads its unit through the
            // DataContext the item template gives it.
            units.ItemTemplate = new FuncDataTemplate<PlanUnit>((unit, scope) => (Control)BuildUnitTile(sp));

            return card;
        }

        public static object BuildUnitWrapPanel(IServiceProvider sp)
        {
            return new WrapPanel();
        }

        public static object BuildUnitTile(IServiceProvider sp)
        {
            var button = new Button();
            button.Classes.Add("NoPadding");
            button.SetValue(Layoutable.MarginProperty, FindStaticResource(sp, "GapTightAll"));
            // The colour arguments are alpha, red, green, blue, so alpha 0 makes the button face
            // invisible and lets the tile's status background show.
            button.Background = new ImmutableSolidColorBrush(new Color(0, 255, 255, 255));
            // The tile's DataContext is the unit, so the command has to be found on the nearest
            // UserControl ancestor's view model instead.
            button.Bind(Button.CommandProperty,
                new ReflectionBindingExtension("$parent[UserControl].((apartments:ProjectApartmentTabViewModel)DataContext).OpenUnitCommand").ProvideValue(sp));
            button.Bind(Button.CommandParameterProperty, new Binding("Dto"));

            var tile = new Border
            {
                MinWidth = 56
            };
            button.Content = tile;
            tile.SetValue(Decorator.PaddingProperty, FindStaticResource(sp, "PaddingTight"));
            tile.SetValue(Border.CornerRadiusProperty, FindStaticResource(sp, "CornerRadiusControl"));
            // The same converter is used with a null parameter for the fill and with "Foreground"
            // for the border and text, so one status drives matching colours.
            tile.Bind(Border.BackgroundProperty, StatusBinding(sp, null));
            tile.SetValue(Border.BorderThicknessProperty, FindStaticResource(sp, "BorderThin"));
            tile.Bind(Border.BorderBrushProperty, StatusBinding(sp, "Foreground"));

            var content = new StackPanel
            {
                Spacing = 0
            };
            tile.Child = content;

            var name = new TextBlock
            {
                FontWeight = FontWeight.SemiBold
            };
            content.Children.Add(name);
            name.Classes.Add("Micro");
            name.Bind(TextBlock.TextProperty, new Binding("Name"));
            name.Bind(TextBlock.ForegroundProperty, StatusBinding(sp, "Foreground"));

            var detail = new TextBlock();
            content.Children.Add(detail);
            detail.Classes.Add("Micro");
            detail.Bind(TextBlock.TextProperty, new Binding("Detail"));
            detail.TextTrimming = TextTrimming.CharacterEllipsis;
            // Long detail text is cut with an ellipsis at 120, so tiles grow from MinWidth 56 only
            // up to that width plus padding.
            detail.MaxWidth = 120;
            detail.Bind(TextBlock.ForegroundProperty, StatusBinding(sp, "Foreground"));

            return button;
        }

        private static object? FindStaticResource(IServiceProvider sp, string key)
        {
            // The lookup returns an untyped object that callers pass straight to SetValue, so each
            // key's resource must fit the target property's type.
            return new StaticResourceExtension(key).ProvideValue(sp);
        }

        private static Binding StatusBinding(IServiceProvider sp, object? converterParameter)
        {
            // A new Binding is made on each call so that every target property gets its own
            // instance.
            return new Binding("Status")
            {
                Converter = (IValueConverter?)FindStaticResource(sp, "StatusBrushConverter"),
                ConverterParameter = converterParameter
            };
        }
    }
}
