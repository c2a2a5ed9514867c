/*
 * Builds, in code, the item panel and per-item template for a list of parking statuses. Each item
 * becomes a fixed-width, transparent button whose content is a badge holding a dot and a localized
 * label. Clicking the button sends the item to SelectStatusCommand on the enclosing UserControl's
 * DataContext. The colours of the badge and the dot come from style classes, each switched on by
 * comparing the item with one Status value through the "EqualityConverter" resource. Margins and
 * the corner radius are read from named resources when they exist.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Parkings;
using CytaVex.Projects;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Parkings;

public partial class ParkingView
{
    /// <summary>
    /// Vertical panel hosting the status buttons without spacing.
    /// </summary>
    private ITemplate<Panel?> StatusItemsPanel =>
        new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 0 });

    /// <summary>
    /// Compact badge-style status button.
    /// Clicking the button executes SelectStatusCommand (passes Status as parameter by binding directly).
    /// The Border inside uses class conditions driven by the status item to show its colour.
    /// </summary>
    private IDataTemplate StatusItemTemplate =>
        new FuncDataTemplate<object>((_, _) => CreateStatusButton());

    private Button CreateStatusButton()
    {
        // The ARGB value has a zero alpha byte, so the button paints nothing and only the badge is
        // visible.
        var button = new Button
        {
            BorderThickness = new Thickness(0, 0, 0, 0),
            Width = 100,
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu)
        };
        button.Classes.Add("NoScale");
        button.Classes.Add("NoPadding");
        // The command lives on the view model of the enclosing UserControl rather than on the
        // item, so the binding climbs to that ancestor; the next line passes the item's own
        // DataContext as the parameter.
        button.Bind(Button.CommandProperty, new Binding("DataContext.SelectStatusCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        });
        button.Bind(Button.CommandParameterProperty, new Binding());

        var badge = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 27
        };
        button.Content = badge;
        // Each class has its own equality test against a single Status. With a Status.Sold item,
        // only IsSold turns on, provided the converter reports true just for equal values.
        BindStatusClass(badge, "IsAll", Status.All);
        BindStatusClass(badge, "IsAvailable", Status.Available);
        BindStatusClass(badge, "IsBooked", Status.Booked);
        BindStatusClass(badge, "IsSold", Status.Sold);

        var content = new StackPanel { Orientation = Orientation.Horizontal };
        badge.Child = content;
        SetFromResource(content, Layoutable.MarginProperty, "GapComfortableX");

        var dot = new Border
        {
            Height = 7,
            Width = 7,
            Opacity = 0.9,
            VerticalAlignment = VerticalAlignment.Center
        };
        content.Children.Add(dot);
        SetFromResource(dot, Border.CornerRadiusProperty, "CornerRadiusCircle");
        SetFromResource(dot, Layoutable.MarginProperty, "GapDefaultRight");
        // The dot uses a separate set of class names so styles can colour it independently of the
        // badge.
        BindStatusClass(dot, "IsAllForDot", Status.All);
        BindStatusClass(dot, "IsAvailableForDot", Status.Available);
        BindStatusClass(dot, "IsBookedForDot", Status.Booked);
        BindStatusClass(dot, "IsSoldForDot", Status.Sold);

        var label = new TextBlock
        {
            Margin = new Thickness(0, 0, 0, 0)
        };
        content.Children.Add(label);
        label.Classes.Add("BodyStrong");
        // The item itself is the localization key. The extension may return either a binding or a
        // plain string, so both cases are handled; any other result leaves Text null.
        var localizedText = new LanguageLocalizeExtension(new Binding()).ProvideValue(null!);
        if (localizedText is IBinding textBinding)
            label.Bind(TextBlock.TextProperty, textBinding);
        else
            label.Text = localizedText as string;
        label.VerticalAlignment = VerticalAlignment.Center;
        label.TextAlignment = TextAlignment.Center;
        label.HorizontalAlignment = HorizontalAlignment.Center;

        return button;
    }

    /// <summary>
    /// The "." path binds the whole DataContext, and ConverterParameter supplies the Status it is
    /// compared with. If the resource is missing, Converter stays null.
    /// </summary>
    private void BindStatusClass(StyledElement target, string className, Status status)
    {
        var binding = new Binding(".")
        {
            Converter = this.FindResource("EqualityConverter") as IValueConverter,
            ConverterParameter = status
        };
        target.BindClass(className, binding, null!);
    }

    /// <summary>
    /// The property is set only when the key resolves to a value of type T; otherwise the property
    /// keeps its current value.
    /// </summary>
    private void SetFromResource<T>(AvaloniaObject target, StyledProperty<T> property, string key)
    {
        if (this.FindResource(key) is T value)
            target.SetValue(property, value);
    }
}
