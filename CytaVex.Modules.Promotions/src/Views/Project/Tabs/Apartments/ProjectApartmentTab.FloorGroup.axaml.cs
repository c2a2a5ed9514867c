/*
 * Builds, in code, one collapsible floor section: a thin separator, a toggle header with a
 * chevron, a "Floor" label, the floor name and a unit-count chip, then a wrapping list of unit
 * cards. Every binding is a relative path (IsExpanded, Name, Units) resolved against the
 * DataContext the returned group receives. The header writes IsExpanded two-way, and that one
 * property drives both the chevron's Folded class and whether the unit list is visible. Resources
 * are resolved through the serviceProvider passed in.
 */
using System;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Path = Avalonia.Controls.Shapes.Path;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;

public partial class ProjectApartmentTab : ReactiveUserControl<OverviewTabViewModel>
{
    private Control BuildFloorGroup(IServiceProvider serviceProvider)
    {
        var group = new StackPanel();

        var separator = new Border
        {
            Height = 1,
            Opacity = 0.8,
            Margin = new Thickness(0, 4, 16, 4)
        };
        // A dynamic resource binding, so the brush follows later changes to the CardBorderBrush
        // resource.
        separator.Bind(Border.BackgroundProperty, new DynamicResourceExtension("CardBorderBrush").ProvideValue(serviceProvider));
        group.Children.Add(separator);

        var header = new ToggleButton();
        header.Classes.Add("FloorHeader");
        // TwoWay, so clicking the header writes IsExpanded back to the data item; the chevron and
        // the unit list both react to that same value.
        header.Bind(ToggleButton.IsCheckedProperty, new Binding("IsExpanded") { Mode = BindingMode.TwoWay });

        var headerContent = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center
        };
        // If GapDefault is missing or not a double, the pattern fails and Spacing keeps its
        // default.
        if (new StaticResourceExtension("GapDefault").ProvideValue(serviceProvider) is double gap)
            headerContent.Spacing = gap;
        header.Content = headerContent;

        var chevron = new Viewbox
        {
            Width = 9,
            VerticalAlignment = VerticalAlignment.Center
        };
        chevron.Classes.Add("Chevron");
        // The "!" negates the bound value, so Folded is present only while the group is collapsed.
        chevron.BindClass("Folded", new Binding("!IsExpanded"), null);

        var chevronIcon = new Path { Stretch = Stretch.Uniform };
        if (new StaticResourceExtension("PointBottomIcon").ProvideValue(serviceProvider) is Geometry icon)
            chevronIcon.Data = icon;
        chevronIcon.Bind(Shape.FillProperty, new DynamicResourceExtension("GrayForegroundBrush").ProvideValue(serviceProvider));
        chevron.Child = chevronIcon;
        headerContent.Children.Add(chevron);

        var floorLabel = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        // The localize extension may yield a binding or a plain value; SetText accepts either.
        SetText(floorLabel, new LanguageLocalizeExtension("Floor").ProvideValue(serviceProvider));
        floorLabel.Classes.Add("Meta");
        headerContent.Children.Add(floorLabel);

        var floorName = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        floorName.Bind(TextBlock.TextProperty, new Binding("Name"));
        floorName.Classes.Add("Meta");
        floorName.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("BlackCloseToBlueBrush").ProvideValue(serviceProvider));
        headerContent.Children.Add(floorName);

        var unitCountChip = new Border();
        unitCountChip.Classes.Add("Chip");
        unitCountChip.Bind(Border.BackgroundProperty, new DynamicResourceExtension("GrayBackgroundBrush").ProvideValue(serviceProvider));

        var unitCount = new TextBlock();
        unitCount.Bind(TextBlock.TextProperty, new Binding("Units.Count"));
        unitCount.Classes.Add("Micro");
        unitCountChip.Child = unitCount;
        headerContent.Children.Add(unitCountChip);

        group.Children.Add(header);

        var units = new ItemsControl
        {
            Margin = new Thickness(24, 8, 0, 4),
            ItemsPanel = new FuncTemplate<Panel?>(BuildUnitsPanel),
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildUnitCard())
        };
        units.Bind(ItemsControl.ItemsSourceProperty, new Binding("Units"));
        units.Bind(Visual.IsVisibleProperty, new Binding("IsExpanded"));
        group.Children.Add(units);

        return group;
    }

    private static Panel BuildUnitsPanel()
    {
        var panel = new WrapPanel();
        // Set at Template priority instead of as a local value, so a local value set later still
        // takes precedence.
        panel.SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
        return panel;
    }

    private static void SetText(TextBlock textBlock, object? value)
    {
        // A binding stays live; any other value is shown via ToString, and null leaves Text null.
        if (value is IBinding binding)
            textBlock.Bind(TextBlock.TextProperty, binding);
        else
            textBlock.Text = value?.ToString();
    }
}
