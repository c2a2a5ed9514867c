/*
 * Builds, in code rather than markup, the visual tree for one agenda entry in a calendar. The tree
 * is an appointment control placed by the item's Begin and End, holding a styled card with a
 * header (start time and localized status) and a details area whose rows hide as the card gets
 * shorter. BuildAgendaItem assembles the tree and uses helpers for the rest: CreateAgendaMenuItem
 * builds context-menu entries bound to commands on the enclosing UserControl's data context, and
 * CreateHiddenBelowHeightQuery builds container queries tied to the card's container name.
 * SetLocalized accepts either a binding or a plain value, and GetResource does typed resource
 * lookup. Plain bindings resolve against each item's data context, while converters, icons and
 * spacing come from this control's resources.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Agenda.ViewModels;
using SatialInterfaces.Controls.Calendar;
using Path = Avalonia.Controls.Shapes.Path;
using Container = Avalonia.Styling.Container;

namespace CytaVex.Modules.Agenda.Views;

[Navigation(Key = nameof(AgendaModuleKeys.Agenda.AgendasList), DefaultValue = true )]
public partial class AgendasListPage : ReactiveUserControl<AgendasListViewModel>
{
    /// <summary>
    /// The card border declares this container name and every height query targets it, so the two
    /// must stay equal or no row ever hides.
    /// </summary>
    private const string AgendaBodyContainerName = "agenda-body-container";

    /// <summary>
    /// Returns a new tree on every call. The named parts are registered in a scope local to this
    /// tree, so many cards can exist without name clashes.
    /// </summary>
    private Control BuildAgendaItem(IServiceProvider serviceProvider)
    {
        var root = new Grid();
        var nameScope = new NameScope();
        // Gives each card its own name scope, so the five names registered below are unique per
        // card rather than per page.
        NameScope.SetNameScope(root, nameScope);

        var contextMenu = new ContextMenu();
        // Each entry's visibility comes from the permission string given here, so an item without
        // that permission is hidden rather than disabled.
        contextMenu.Items.Add(CreateAgendaMenuItem(serviceProvider, "Open", "OpenAgendaCommand", "Permissions.Agendas.Agendas.View", "OpenInNewWindowIcon", "BlackCloseToBlueBrush"));
        contextMenu.Items.Add(CreateAgendaMenuItem(serviceProvider, "Edit", "EditAgendaCommand", "Permissions.Agendas.Agendas.Update", "EditIcon", "BlueBrush"));
        contextMenu.Items.Add(CreateAgendaMenuItem(serviceProvider, "Delete", "DeleteAgendaCommand", "Permissions.Agendas.Agendas.Delete", "TrashBinIcon", "RedBrush3"));
        root.ContextMenu = contextMenu;

        var appointment = new AppointmentControl
        {
            Margin = new Thickness(0.5, 0.5, 0.5, 0.5),
            Padding = new Thickness(0, 0, 0, 0)
        };
        // Begin and End decide where and how tall the appointment sits in the calendar. The card's
        // height, and so the height queries, follow from this span.
        appointment.Bind(AppointmentControl.BeginProperty, new Binding("Begin"));
        appointment.Bind(AppointmentControl.EndProperty, new Binding("End"));
        root.Children.Add(appointment);

        var cardBorder = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            CornerRadius = GetResource<CornerRadius>("CornerRadiusSurface"),
            ClipToBounds = true
        };
        cardBorder.Classes.Add("AgendaCard");
        // Adds or removes the "Cancelled" class as IsCancelled changes. The style added just below
        // matches that class and drops opacity to 0.45.
        cardBorder.BindClass("Cancelled", new Binding("IsCancelled"), null);
        Container.SetName(cardBorder, AgendaBodyContainerName);
        // Height-based container queries only evaluate when the container measures its height;
        // with width-only sizing the hide rules below would not apply.
        Container.SetSizing(cardBorder, ContainerSizing.WidthAndHeight);

        var cardResources = (ResourceDictionary)cardBorder.Resources;
        // Deferred entries build their brush only when first looked up. The FindResource calls
        // further down trigger that creation on this card's own dictionary.
        cardResources.AddDeferred("AgendaCardBackgroundBrush", _ => CreateAgendaCardBackgroundBrush());
        cardResources.AddDeferred("AgendaCardOnPointerOverBackgroundBrush", _ => CreateAgendaCardOnPointerOverBackgroundBrush());
        cardResources.AddDeferred("AgendaCardOnPressedOverBackgroundBrush", _ => CreateAgendaCardOnPressedOverBackgroundBrush());
        cardResources.AddDeferred("AgendaCardTopLayerBackgroundBrush", _ => CreateAgendaCardTopLayerBackgroundBrush());

        var cancelledStyle = new Style(x => x.OfType<Border>().Class("AgendaCard").Class("Cancelled"));
        cancelledStyle.Setters.Add(new Setter(Visual.OpacityProperty, 0.45));
        cardBorder.Styles.Add(cancelledStyle);

        var cardStyle = new Style(x => x.OfType<Border>().Class("AgendaCard"));
        // FindResource resolves the brush once at build time, so the setter holds that brush
        // object rather than a dynamic reference.
        cardStyle.Setters.Add(new Setter(Border.BackgroundProperty, cardBorder.FindResource("AgendaCardBackgroundBrush")));
        // Nested under the AgendaCard style, these two override the background while the pointer
        // is over the card or it is pressed.
        var pointerOverStyle = new Style(x => x.Nesting().Class(":pointerover"));
        pointerOverStyle.Setters.Add(new Setter(Border.BackgroundProperty, cardBorder.FindResource("AgendaCardOnPointerOverBackgroundBrush")));
        cardStyle.Children.Add(pointerOverStyle);
        var pressedStyle = new Style(x => x.Nesting().Class(":pressed"));
        pressedStyle.Setters.Add(new Setter(Border.BackgroundProperty, cardBorder.FindResource("AgendaCardOnPressedOverBackgroundBrush")));
        cardStyle.Children.Add(pressedStyle);
        cardBorder.Styles.Add(cardStyle);

        appointment.Child = cardBorder;

        var bodyGrid = new DockPanel
        {
            Margin = GetResource<Thickness>("GapTightAll"),
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        var bodyTextStyle = new Style(x => x.OfType<TextBlock>());
        bodyTextStyle.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 0)));
        // Unlike the card brushes, the foreground uses a dynamic resource, so it follows later
        // changes to that resource.
        bodyTextStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("BlackCloseToBlueBrush")));
        bodyGrid.Styles.Add(bodyTextStyle);
        cardBorder.Child = bodyGrid;

        var headerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        // The header with the time and status is docked on top at the card's width, however wide
        // the details are; the details fill the remaining height.
        DockPanel.SetDock(headerGrid, Dock.Top);
        bodyGrid.Children.Add(headerGrid);

        var timeText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            TextAlignment = TextAlignment.Left
        };
        Grid.SetColumn(timeText, 0);
        timeText.Classes.Add("Micro");
        timeText.Bind(ToolTip.TipProperty, new Binding("TimeRangeText"));
        // Shows only the start time, through a converter taken from this control's resources; the
        // full range appears in the tooltip. If the converter is not found, `as` yields null and
        // the binding runs without one.
        timeText.Bind(TextBlock.TextProperty, new Binding("Begin")
        {
            Converter = this.FindResource("DateTimeToTimeOnlyStringConverter") as IValueConverter
        });
        headerGrid.Children.Add(timeText);

        var statusBorder = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 18,
            CornerRadius = GetResource<CornerRadius>("CornerRadiusSurface")
        };
        Grid.SetColumn(statusBorder, 1);
        // The localize extension may produce either a binding or a fixed value; SetLocalized
        // handles both.
        SetLocalized(statusBorder, ToolTip.TipProperty, new LanguageLocalizeExtension(new Binding("Status")).ProvideValue(serviceProvider));
        // Reuses the card's deferred top-layer brush. If the lookup fails, `as` gives null and the
        // status pill has no background.
        statusBorder.Background = cardBorder.FindResource("AgendaCardTopLayerBackgroundBrush") as IBrush;
        headerGrid.Children.Add(statusBorder);

        var statusText = new TextBlock
        {
            Margin = GetResource<Thickness>("GapTightX"),
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        statusText.Classes.Add("Micro");
        SetLocalized(statusText, TextBlock.TextProperty, new LanguageLocalizeExtension(new Binding("Status")).ProvideValue(serviceProvider));
        statusBorder.Child = statusText;

        var detailsGrid = new Grid
        {
            Name = "AgendaCardDetailsStackPanel",
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = GetResource<Thickness>("GapTightTop")
        };
        Grid.SetRow(detailsGrid, 1);
        nameScope.Register("AgendaCardDetailsStackPanel", detailsGrid);
        // The card container's height decides which rows stay; each rule hides at or below its
        // threshold. Example: at a height of 70, client (40) and project (60) stay, while location
        // (77) and description (120) are hidden; the title is never hidden.
        detailsGrid.Styles.Add(CreateHiddenBelowHeightQuery(40, x => x.OfType<WrapPanel>().Name("ClientWrapPanel")));
        detailsGrid.Styles.Add(CreateHiddenBelowHeightQuery(60, x => x.OfType<WrapPanel>().Name("ProjectWrapPanel")));
        detailsGrid.Styles.Add(CreateHiddenBelowHeightQuery(77, x => x.OfType<TextBlock>().Name("LocationText")));
        detailsGrid.Styles.Add(CreateHiddenBelowHeightQuery(120, x => x.OfType<TextBlock>().Name("DescriptionText")));

        var detailsTextStyle = new Style(x => x.OfType<TextBlock>());
        detailsTextStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty, 12d));
        detailsTextStyle.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeight.Medium));
        detailsTextStyle.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left));
        detailsTextStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
        detailsGrid.Styles.Add(detailsTextStyle);

        var wrapPanelStyle = new Style(x => x.OfType<WrapPanel>());
        wrapPanelStyle.Setters.Add(new Setter(WrapPanel.OrientationProperty, Orientation.Horizontal));
        wrapPanelStyle.Setters.Add(new Setter(WrapPanel.ItemSpacingProperty, 4d));
        wrapPanelStyle.Setters.Add(new Setter(WrapPanel.LineSpacingProperty, 0d));
        detailsGrid.Styles.Add(wrapPanelStyle);
        bodyGrid.Children.Add(detailsGrid);

        var detailsRows = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,*"),
            RowSpacing = GetResource<double>("GapTight")
        };
        detailsGrid.Children.Add(detailsRows);

        var titleText = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetRow(titleText, 0);
        titleText.Bind(TextBlock.TextProperty, new Binding("Title"));
        detailsRows.Children.Add(titleText);

        var clientWrapPanel = new WrapPanel { Name = "ClientWrapPanel" };
        Grid.SetRow(clientWrapPanel, 1);
        nameScope.Register("ClientWrapPanel", clientWrapPanel);
        // Visibility bindings use Style priority instead of local priority, so the
        // hide-below-height style setters can still win. A local binding would override them.
        // Client needs only a non-null object, and its text comes from Client.Name.
        clientWrapPanel.Bind(Visual.IsVisibleProperty, new Binding("Client") { Converter = ObjectConverters.IsNotNull, Priority = BindingPriority.Style });
        var clientText = new TextBlock();
        clientText.Bind(TextBlock.TextProperty, new Binding("Client.Name"));
        clientWrapPanel.Children.Add(clientText);
        detailsRows.Children.Add(clientWrapPanel);

        var projectWrapPanel = new WrapPanel { Name = "ProjectWrapPanel" };
        Grid.SetRow(projectWrapPanel, 2);
        nameScope.Register("ProjectWrapPanel", projectWrapPanel);
        // Project is treated as a string: the row shows only when it is neither null nor empty.
        projectWrapPanel.Bind(Visual.IsVisibleProperty, new Binding("Project") { Converter = StringConverters.IsNotNullOrEmpty, Priority = BindingPriority.Style });
        var projectText = new TextBlock();
        projectText.Bind(TextBlock.TextProperty, new Binding("Project"));
        projectWrapPanel.Children.Add(projectText);
        detailsRows.Children.Add(projectWrapPanel);

        var locationText = new TextBlock { Name = "LocationText" };
        Grid.SetRow(locationText, 3);
        nameScope.Register("LocationText", locationText);
        locationText.Bind(Visual.IsVisibleProperty, new Binding("Location") { Converter = StringConverters.IsNotNullOrEmpty, Priority = BindingPriority.Style });
        locationText.Bind(TextBlock.TextProperty, new Binding("Location"));
        detailsRows.Children.Add(locationText);

        var descriptionText = new TextBlock
        {
            Name = "DescriptionText",
            TextWrapping = TextWrapping.WrapWithOverflow,
            TextTrimming = TextTrimming.WordEllipsis
        };
        Grid.SetRow(descriptionText, 4);
        nameScope.Register("DescriptionText", descriptionText);
        // Visibility depends on Description while the text shows DescriptionPreview, so an empty
        // preview with a non-empty description still leaves an empty row visible.
        descriptionText.Bind(Visual.IsVisibleProperty, new Binding("Description") { Converter = StringConverters.IsNotNullOrEmpty, Priority = BindingPriority.Style });
        descriptionText.Bind(TextBlock.TextProperty, new Binding("DescriptionPreview"));
        descriptionText.HorizontalAlignment = HorizontalAlignment.Stretch;
        detailsRows.Children.Add(descriptionText);

        return root;
    }

    /// <summary>
    /// Builds one context-menu entry: a localized header, a command looked up by name, a
    /// permission-based visibility and a tinted icon.
    /// </summary>
    private MenuItem CreateAgendaMenuItem(IServiceProvider serviceProvider, string header, string commandName, string permission, string iconKey, string iconBrushKey)
    {
        var menuItem = new MenuItem();
        SetLocalized(menuItem, MenuItem.HeaderProperty, new LanguageLocalizeExtension(header).ProvideValue(serviceProvider));
        // Inside the menu the data context is the agenda item, so the command is read from the
        // DataContext of the nearest UserControl ancestor. For example, "EditAgendaCommand"
        // becomes the path "DataContext.EditAgendaCommand".
        menuItem.Bind(MenuItem.CommandProperty, new Binding($"DataContext.{commandName}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        // A binding with no path passes the agenda item itself as the command parameter.
        menuItem.Bind(MenuItem.CommandParameterProperty, new Binding());
        // The binding source is the item's data context. The permission converter gets the
        // permission string as its parameter and decides visibility from both.
        menuItem.Bind(Visual.IsVisibleProperty, new Binding
        {
            Converter = this.FindResource("PermissionConverter") as IValueConverter,
            ConverterParameter = permission
        });

        var icon = new Path
        {
            Data = this.FindResource(iconKey) as Geometry,
            Stretch = Stretch.Uniform
        };
        // The fill tracks the brush resource dynamically; the geometry, by contrast, is resolved
        // once and is null if the key is missing.
        icon.Bind(Shape.FillProperty, new DynamicResourceExtension(iconBrushKey));
        // The Viewbox fixes the width at 13 and scales the uniformly stretched path to fit.
        menuItem.Icon = new Viewbox { Width = 13, Child = icon };

        return menuItem;
    }

    /// <summary>
    /// Wraps a style that sets IsVisible to false for the matched controls in a query on the named
    /// card container. The style applies only while the container's height is at or below the given
    /// value, so at exactly 40 the client row is already hidden.
    /// </summary>
    private static ContainerQuery CreateHiddenBelowHeightQuery(double height, Func<Selector?, Selector> selector)
    {
        var query = new ContainerQuery
        {
            Name = AgendaBodyContainerName,
            Query = StyleQueries.Height(null, StyleQueryComparisonOperator.LessThanOrEquals, height)
        };
        var style = new Style(selector);
        style.Setters.Add(new Setter(Visual.IsVisibleProperty, false));
        query.Children.Add(style);
        return query;
    }

    /// <summary>
    /// Binds the property when given a binding and otherwise assigns the value directly, so callers
    /// need not know which form the localize extension returned.
    /// </summary>
    private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, object? value)
    {
        if (value is IBinding binding)
        {
            target.Bind(property, binding);
        }
        else
        {
            target.SetValue(property, value);
        }
    }

    private T? GetResource<T>(string key)
    {
        // Returns default(T) when the key is missing or holds another type, so a missing Thickness
        // or CornerRadius silently becomes zero rather than failing.
        return this.FindResource(key) is T value ? value : default;
    }
}
