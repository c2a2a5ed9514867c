/*
 * Builds, in code, the visuals for a list of items on the supplier page: a text template showing
 * each item's Name, a vertical StackPanel for the items, and a row template. Each row has a hover
 * highlight, a name cell that runs a select command when pressed, edit and delete icon buttons,
 * and a thin separator. Every command is looked up on the item's own DataContext. Each command's
 * parameter is the DataContext of the element named AddSupplierWindow. The constructor loads the
 * markup and registers an empty activation block.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using Avalonia.Xaml.Interactions.Custom;
using Avalonia.Xaml.Interactivity;
using cytaVex.apps.Module.Suppliers.ViewModels;
using ReactiveUI;
using System.Reactive.Disposables;

namespace cytaVex.apps.Module.Suppliers.Views;

public partial class AddSupplierPage : ReactiveUserControl<AddSupplierViewModel>
{
    public AddSupplierPage()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
        });
    }

    private static Control BuildNameTemplate()
    {
        var text = new TextBlock();
        // The path Name is resolved against each item's DataContext, so any item object that
        // exposes Name will display.
        text.Bind(TextBlock.TextProperty, new Binding("Name"));
        return text;
    }

    private static Panel BuildItemsPanel()
    {
        return new StackPanel();
    }

    private static Control BuildItemTemplate()
    {
        // Row 0 is fixed at 45 pixels and holds the item. Row 1 takes the remaining space and
        // holds the 1-pixel separator.
        var root = new Grid
        {
            RowDefinitions = new RowDefinitions("45,*")
        };

        var itemBorder = new Border
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetRow(itemBorder, 0);
        // The zero-alpha background is invisible but not null, so the border can be hit-tested and
        // :pointerover can apply. The second style then swaps in a translucent tint while the
        // pointer hovers.
        itemBorder.Styles.Add(new Style(x => x.OfType<Border>())
        {
            Setters = { new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(Color.FromUInt32(0x00FFFFFF))) }
        });
        itemBorder.Styles.Add(new Style(x => x.OfType<Border>().Class(":pointerover"))
        {
            Setters = { new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(Color.FromUInt32(0x331794E0))) }
        });
        root.Children.Add(itemBorder);

        var itemGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };
        itemBorder.Child = itemGrid;

        // The transparent background makes the whole name cell respond to pointer presses, not
        // just the text glyphs.
        var nameBorder = new Border
        {
            Background = new ImmutableSolidColorBrush(Color.FromUInt32(0x00FFFFFF)),
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetColumn(nameBorder, 0);

        var selectBehavior = new ExecuteCommandOnPointerPressedBehavior();
        // The command comes from the item. The parameter is resolved by element name through the
        // name scope that the row ends up in.
        selectBehavior.Bind(ExecuteCommandBehaviorBase.CommandProperty, new Binding("SelectCommand"));
        selectBehavior.Bind(ExecuteCommandBehaviorBase.CommandParameterProperty, new Binding("DataContext") { ElementName = "AddSupplierWindow" });
        Interaction.GetBehaviors(nameBorder).Add(selectBehavior);

        var nameText = new TextBlock
        {
            Margin = new Thickness(10, 0, 0, 0),
            FontSize = 15,
            FontWeight = FontWeight.Medium,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        nameBorder.Child = nameText;
        itemGrid.Children.Add(nameBorder);

        var actions = new StackPanel
        {
            Margin = new Thickness(0, 0, 10, 0),
            Orientation = Orientation.Horizontal,
            Spacing = 14,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The Auto column sizes to the two buttons, and the name cell takes the star column.
        // Presses on the buttons therefore never reach the select behavior.
        Grid.SetColumn(actions, 1);
        actions.Children.Add(CreateIconButton("EditCommand", "EditIcon", 0xFF1794E0));
        actions.Children.Add(CreateIconButton("DeleteCommand", "TrashBinIcon", 0xFFF92727));
        itemGrid.Children.Add(actions);

        var separator = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(3, 0, 3, 0),
            Background = new ImmutableSolidColorBrush(Color.FromUInt32(0xFFE5E7EB)),
            Height = 1,
            CornerRadius = new CornerRadius(5)
        };
        Grid.SetRow(separator, 1);
        root.Children.Add(separator);

        return root;
    }

    private static Button CreateIconButton(string commandName, string iconKey, uint fill)
    {
        var button = new Button
        {
            Background = new ImmutableSolidColorBrush(Color.FromUInt32(0x00FFFFFF)),
            Padding = new Thickness(0)
        };
        button.Bind(Button.CommandProperty, new Binding(commandName));
        button.Bind(Button.CommandParameterProperty, new Binding("DataContext") { ElementName = "AddSupplierWindow" });

        var icon = new Path
        {
            Stretch = Stretch.Uniform,
            Fill = new ImmutableSolidColorBrush(Color.FromUInt32(fill))
        };
        // The resource lookup walks up from the icon, so the geometry arrives only once the button
        // is attached under an ancestor that provides iconKey. Until then Data stays unset.
        icon.Bind(Path.DataProperty, icon.GetResourceObservable(iconKey));

        // The Viewbox fixes the icon height at 14, while Uniform stretch keeps the path's aspect
        // ratio.
        button.Content = new Viewbox
        {
            Height = 14,
            Child = icon
        };

        return button;
    }
}
