/*
 * Builds three small row pieces in code for the agenda list: a compact tinted time-and-title box,
 * a title with an optional location line, and a status chip. Each piece binds by property name to
 * whatever data context it inherits, so the bound item must expose BeginTime, DisplayTitle,
 * Location, StatusBrushKey and StatusText. Sizes and converters are looked up with FindResource
 * once, when the piece is built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Agenda.ViewModels;

namespace CytaVex.Modules.Agenda.Views;

public partial class AgendasListPage : ReactiveUserControl<AgendasListViewModel>
{
    private Control BuildCompactEntry()
    {
        // The casts unbox the resource values, so a missing CornerRadiusControl or PaddingTight
        // resource throws here rather than falling back to a default.
        var border = new Border
        {
            CornerRadius = (CornerRadius)this.FindResource("CornerRadiusControl")!,
            Padding = (Thickness)this.FindResource("PaddingTight")!
        };
        // A dynamic resource binding is used so the background follows later changes to
        // BlueBackgroundBrush, unlike the values above, which are read only once.
        border.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BlueBackgroundBrush"));

        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = (double)this.FindResource("GapTight")!
        };
        border.Child = panel;

        var timeText = new TextBlock();
        panel.Children.Add(timeText);
        timeText.Classes.Add("Micro");
        // The converter is cast with a nullable type, so if the resource is missing the binding
        // simply runs without a converter.
        timeText.Bind(TextBlock.TextProperty, new Binding("BeginTime")
        {
            Converter = (IValueConverter?)this.FindResource("DateTimeToTimeOnlyStringConverter")
        });

        var titleText = new TextBlock();
        panel.Children.Add(titleText);
        titleText.Classes.Add("Micro");
        titleText.TextTrimming = TextTrimming.CharacterEllipsis;
        titleText.Bind(TextBlock.TextProperty, new Binding("DisplayTitle"));

        return border;
    }

    private Control BuildEntrySummary()
    {
        var panel = new StackPanel
        {
            Spacing = (double)this.FindResource("GapTight")!,
            VerticalAlignment = VerticalAlignment.Center
        };

        var titleText = new TextBlock();
        panel.Children.Add(titleText);
        titleText.Classes.Add("RowTitle");
        titleText.Bind(TextBlock.TextProperty, new Binding("DisplayTitle"));

        var locationText = new TextBlock();
        panel.Children.Add(locationText);
        locationText.Classes.Add("RowMeta");
        locationText.Bind(TextBlock.TextProperty, new Binding("Location"));
        // Hides the location line when Location is null or empty, so no blank row takes up space.
        locationText.Bind(Visual.IsVisibleProperty, new Binding("Location")
        {
            Converter = StringConverters.IsNotNullOrEmpty
        });

        return panel;
    }

    private Control BuildStatusChip()
    {
        var border = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left
        };
        border.Classes.Add("Chip");

        var statusText = new TextBlock();
        border.Child = statusText;
        // The status colour comes from a key that the KeyToBrush converter turns into a brush.
        statusText.Bind(TextBlock.ForegroundProperty, new Binding("StatusBrushKey")
        {
            Converter = (IValueConverter?)this.FindResource("KeyToBrush")
        });
        statusText.Bind(TextBlock.TextProperty, new Binding("StatusText"));

        return border;
    }
}
