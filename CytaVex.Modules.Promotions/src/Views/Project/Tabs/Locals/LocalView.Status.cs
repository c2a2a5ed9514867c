/*
 * Builds in code the status filter of LocalView's header: a stack panel with no spacing and an
 * item template that makes one transparent button for each status. Each button calls the enclosing
 * UserControl's SelectStatusCommand with its own item as parameter. It shows a small dot and the
 * localized status name inside a badge. The badge and the dot get one style class for each status,
 * driven by ItemIs, which hands the item and a Status to the EqualityConverter resource, so styles
 * can set the look of each status.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Projects;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Locals;

// The status list of the header: one badge button a status, as LocalView.axaml lays it out.
public partial class LocalView
{
    private static ITemplate<Panel?> CreateStatusItemsPanel() => new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 0 });

    private IDataTemplate CreateStatusItemTemplate() => new FuncDataTemplate<object>((_, _) => CreateStatusItem());

    private Button CreateStatusItem()
    {
        var button = new Button { Width = 100, BorderThickness = new Thickness(0), Background = Brushes.Transparent };
        button.Classes.Add("NoScale");
        button.Classes.Add("NoPadding");
        // Inside the item template the data context is the status itself, so the command is
        // reached through the DataContext of the nearest UserControl ancestor.
        button.Bind(Button.CommandProperty, new Binding("DataContext.SelectStatusCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        // An empty binding passes the whole item, the status, as the command parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());

        var dot = new Border { Height = 7, Width = 7, Opacity = 0.9, VerticalAlignment = VerticalAlignment.Center };
        SetResource(dot, MarginProperty, "GapDefaultRight");
        SetResource(dot, Border.CornerRadiusProperty, "CornerRadiusCircle");
        var text = new TextBlock { VerticalAlignment = VerticalAlignment.Center, TextAlignment = TextAlignment.Center };
        text.Classes.Add("BodyStrong");
        // The item is bound as the localization key, so the badge text is the status name in the
        // current language.
        SetLocalized(text, TextBlock.TextProperty, new LanguageLocalizeExtension(new Binding()));
        var content = new StackPanel { Orientation = Orientation.Horizontal, Children = { dot, text } };
        SetResource(content, MarginProperty, "GapComfortableX");
        var badge = new Border { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, Height = 27, Child = content };
        // For each of the four statuses, a class such as IsBooked on the badge and IsBookedForDot
        // on the dot is toggled by the ItemIs result for that status.
        foreach (var (name, status) in new[] { ("IsAll", Status.All), ("IsAvailable", Status.Available), ("IsBooked", Status.Booked), ("IsSold", Status.Sold) })
        {
            badge.BindClass(name, ItemIs(status), null!);
            dot.BindClass(name + "ForDot", ItemIs(status), null!);
        }
        button.Content = badge;
        return button;
    }

    /// <summary>
    /// The "." path takes the item itself and hands it, with the status as parameter, to the
    /// EqualityConverter resource.
    /// </summary>
    private Binding ItemIs(Status status) => new(".")
    {
        Converter = (IValueConverter?)StaticResource("EqualityConverter"),
        ConverterParameter = status
    };
}
