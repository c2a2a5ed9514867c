/*
 * Builds in code the parts of a status filter list: converter resources, a panel template, and a
 * per-item data template. Each item becomes a transparent button that runs SelectStatusCommand
 * from the DataContext of the nearest enclosing UserControl and passes the item itself as the
 * parameter. Style classes on the button's border and colored dot switch on when the item equals
 * All, Available, Booked or Sold. The equality converter handed to CreateStatusTemplate is the one
 * every class binding uses.
 */
namespace cytaVex.Modules.Projects.Views.Project.Tabs.Locals;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using cytaVex.apps.MVVM.Converters;
using cytaVex.apps.MVVM.Extensions;
using cytaVex.Projects;
using ViewModels.Project.Tabs.Locals;

public partial class LocalView : Avalonia.ReactiveUI.ReactiveUserControl<cytaVex.Modules.Projects.ViewModels.Project.Tabs.Locals.LocalViewModel>
{
    private static void AddConverterResources(IResourceDictionary resources)
    {
        // Indexer assignment replaces any entry already under the same key instead of throwing.
        resources["EqualityConverter"] = new EqualityConverter();
        resources["CurrencyConverter"] = new CurrencyConverter();
        resources["DateTimeToStringConverter"] = new DateTimeToStringConverter();
        resources["CulturedNumberConverter"] = new CulturedNumberConverter();
        resources["AndOrConverter"] = new AndOrConverter();
    }

    private static ITemplate<Panel?> CreateStatusItemsPanel()
    {
        // Zero spacing stacks the status buttons with no gap between them.
        return new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 0 });
    }

    private static IDataTemplate CreateStatusTemplate(IValueConverter equalityConverter)
    {
        // Both arguments are ignored; every item gets a fresh button, and the item reaches it
        // through the inherited DataContext.
        return new FuncDataTemplate<object>((_, _) => CreateStatusButton(equalityConverter));
    }

    private static Binding StatusBinding(IValueConverter equalityConverter, Status status)
    {
        // Binds to the item itself, and the converter compares it with the given Status so the
        // result can toggle a class.
        return new Binding(".")
        {
            Converter = equalityConverter,
            ConverterParameter = status,
        };
    }

    private static Control CreateStatusButton(IValueConverter equalityConverter)
    {
        var button = new Button
        {
            BorderThickness = new Thickness(0),
            Width = 100,
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
        };
        button.Classes.Add("NoScale");
        button.Classes.Add("NoPadding");
        // The command is not on the item, so the binding climbs to the enclosing UserControl and
        // reads it from that control's DataContext.
        button.Bind(Button.CommandProperty, new Binding("DataContext.SelectStatusCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl),
            },
        });
        // An empty binding passes the current item, so the command learns which status was chosen.
        button.Bind(Button.CommandParameterProperty, new Binding());

        var border = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 27,
        };
        button.Content = border;
        // At most one of these classes is on for a given item, and styles pick the look from it.
        border.BindClass("IsAll", StatusBinding(equalityConverter, Status.All), null);
        border.BindClass("IsAvailable", StatusBinding(equalityConverter, Status.Available), null);
        border.BindClass("IsBooked", StatusBinding(equalityConverter, Status.Booked), null);
        border.BindClass("IsSold", StatusBinding(equalityConverter, Status.Sold), null);

        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(12, 0, 12, 0),
        };
        border.Child = panel;

        var dot = new Border
        {
            Height = 7,
            Width = 7,
            Opacity = 0.9,
            VerticalAlignment = VerticalAlignment.Center,
            CornerRadius = new CornerRadius(100),
            Margin = new Thickness(0, 0, 7, 0),
        };
        // The dot uses its own class names, so styles for the dot and for the border can target
        // them separately.
        dot.BindClass("IsAllForDot", StatusBinding(equalityConverter, Status.All), null);
        dot.BindClass("IsAvailableForDot", StatusBinding(equalityConverter, Status.Available), null);
        dot.BindClass("IsBookedForDot", StatusBinding(equalityConverter, Status.Booked), null);
        dot.BindClass("IsSoldForDot", StatusBinding(equalityConverter, Status.Sold), null);
        panel.Children.Add(dot);

        var label = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        // ProvideValue may return either a binding or a plain value, so both cases are handled.
        var text = new LanguageLocalizeExtension(new Binding()).ProvideValue(null);
        if (text is IBinding textBinding)
        {
            label.Bind(TextBlock.TextProperty, textBinding);
        }
        else
        {
            label.Text = text?.ToString();
        }
        panel.Children.Add(label);

        // The button is the template's root, with the border, panel, dot and label nested inside
        // it.
        return button;
    }
}
