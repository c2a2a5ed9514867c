/*
 * Builds, in code, the item templates for the overview widget: a legend entry, the vertical items
 * panel for the payment list, and a payment row. Each method returns a fresh control tree, and its
 * bindings resolve against whatever data context that tree receives. Spacing, corner radii,
 * converters and icon geometry are read once through FindResource when a method runs, while
 * brushes bound through DynamicResourceExtension follow later resource changes. The methods share
 * no state, so they can be called in any order.
 */
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Home.ViewModels;
using System;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Path = Avalonia.Controls.Shapes.Path;

namespace CytaVex.Modules.Home.Views;

public partial class OverviewWidgetView : ReactiveUserControl<OverviewWidgetViewModel>
{
    // Legend entry: coloured dot followed by the entry name
    private Control BuildLegendItem()
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        // This spacing value is captured once and does not follow later theme changes.
        panel.SetValue(StackPanel.SpacingProperty, this.FindResource("GapTight"));

        var dot = new Border { Height = 11d, Width = 11d };
        dot.SetValue(Border.CornerRadiusProperty, this.FindResource("CornerRadiusControl"));
        dot.Bind(Border.BackgroundProperty, new Binding("Color"));
        panel.Children.Add(dot);

        var label = new TextBlock { LineHeight = 16d };
        // A new LocalizeConverter instance is created for each legend entry built.
        label.Bind(TextBlock.TextProperty, new Binding("Name") { Converter = new CytaVex.Apps.MVVM.Converters.LocalizeConverter() });
        label.Classes.Add("Meta");
        panel.Children.Add(label);

        return panel;
    }

    // Items panel for the payment list
    private Control BuildItemsPanel()
    {
        var panel = new StackPanel();
        // Template priority lets local values set on the panel later override these defaults.
        panel.SetValue(StackPanel.SpacingProperty, this.FindResource("GapGroup"), BindingPriority.Template);
        panel.SetValue(MarginProperty, this.FindResource("GapDefaultRight"), BindingPriority.Template);
        return panel;
    }

    // Payment row: accent bar, amount with sender, date on the right
    private Control BuildPaymentRow()
    {
        // Auto columns hold the accent bar and the date, and the star column takes all remaining
        // width for the amount and sender.
        var root = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Height = 56d,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };

        var accent = new Border { Width = 2d, VerticalAlignment = VerticalAlignment.Stretch };
        Grid.SetColumn(accent, 0);
        accent.SetValue(Border.CornerRadiusProperty, this.FindResource("CornerRadiusControl"));
        // Bound dynamically, so the bar follows BlueBrush when resources change.
        accent.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BlueBrush"));
        accent.SetValue(MarginProperty, this.FindResource("GapComfortableRight"));
        root.Children.Add(accent);

        // The two equal star rows split the 56-pixel height into 28 pixels each: amount on top,
        // sender below.
        var content = new Grid
        {
            RowDefinitions = new RowDefinitions("*,*"),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        Grid.SetColumn(content, 1);
        root.Children.Add(content);

        var amount = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetRow(amount, 0);
        amount.Classes.Add("SectionTitle");
        amount.Bind(TextBlock.TextProperty, new Binding("Amount")
        {
            Converter = this.FindResource("CurrencyConverter") as IValueConverter
        });
        content.Children.Add(amount);

        var sender = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Orientation = Orientation.Horizontal
        };
        Grid.SetRow(sender, 1);
        content.Children.Add(sender);

        var avatar = new Border
        {
            Height = 21d,
            Width = 21d,
            VerticalAlignment = VerticalAlignment.Center
        };
        avatar.SetValue(Border.CornerRadiusProperty, this.FindResource("CornerRadiusCircle"));
        avatar.SetValue(MarginProperty, this.FindResource("GapTightRight"));
        // The profile image is scaled into a 21x21 circle, so high-quality interpolation keeps it
        // smooth.
        RenderOptions.SetBitmapInterpolationMode(avatar, BitmapInterpolationMode.HighQuality);
        var avatarBrush = new ImageBrush { Stretch = Stretch.UniformToFill };
        // The brush is not in the visual tree and has no data context: it follows the avatar's
        // row, so ProfileImage resolves.
        avatarBrush.Bind(ImageBrush.SourceProperty, avatar.GetObservable(DataContextProperty)
            .Select(row => (IImageBrushSource?)(row as CytaVex.Modules.Home.Models.UpcomingPayment)?.ProfileImage));
        // The Border clips its background to the circular corner radius; if the row is not an
        // UpcomingPayment, the cast gives null and the avatar stays empty.
        avatar.Background = avatarBrush;
        sender.Children.Add(avatar);

        var fromName = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        fromName.Classes.Add("Body");
        fromName.Bind(TextBlock.TextProperty, new Binding("FromName"));
        sender.Children.Add(fromName);

        // Bottom alignment lines the date up with the sender line rather than centring it on the
        // row.
        var datePanel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Bottom,
            Orientation = Orientation.Horizontal
        };
        Grid.SetColumn(datePanel, 2);
        root.Children.Add(datePanel);

        // The Viewbox fixes the width at 16 and scales the calendar geometry uniformly to fit.
        var iconBox = new Viewbox { Width = 16d, VerticalAlignment = VerticalAlignment.Center };
        iconBox.SetValue(MarginProperty, this.FindResource("GapDefaultRight"));
        var icon = new Path { Stretch = Stretch.Uniform };
        icon.SetValue(Path.DataProperty, this.FindResource("CalenderIcon"));
        icon.Bind(Shape.FillProperty, new DynamicResourceExtension("GrayForegroundBrush2"));
        iconBox.Child = icon;
        datePanel.Children.Add(iconBox);

        var date = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        date.Classes.Add("Meta");
        // As with the amount, a missing or non-converter resource leaves this binding with no
        // converter.
        date.Bind(TextBlock.TextProperty, new Binding("Date")
        {
            Converter = this.FindResource("DateTimeToStringConverter") as IValueConverter
        });
        datePanel.Children.Add(date);

        return root;
    }
}
