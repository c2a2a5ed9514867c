/*
 * Builds, in code, the look of one entry in the selection drop-downs and the panel that holds the
 * entries. Each entry is a two-row grid: the item's Name inside a border, and a thin separator
 * below it. The border's style class follows IsSelected, and pressing it runs the item's
 * SelectCommand. Margins and the corner radius come from resources when those are found.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Xaml.Interactions.Custom;
using Avalonia.Xaml.Interactivity;

namespace CytaVex.Modules.Promotions.Views.ProjectsList;

public partial class AdvancedProjectSearchTab : UserControl
{
    public AdvancedProjectSearchTab()
    {
        InitializeComponent();
    }

    // Entry of the selection drop-downs: a 36 px row with the name and a 1 px separator row.
    private Control BuildSelectableItem()
    {
        var itemGrid = new Grid
        {
            RowDefinitions = new RowDefinitions
            {
                new RowDefinition(new GridLength(36, GridUnitType.Pixel)),
                new RowDefinition(new GridLength(1, GridUnitType.Pixel))
            }
        };

        var itemBorder = new Border
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetRow(itemBorder, 0);
        // The two classes are bound to opposite values of IsSelected, so only one applies at a
        // time and styles can switch the look when selection changes.
        itemBorder.BindClass("IsSelectedFromCombobox", new Binding("IsSelected"), null);
        itemBorder.BindClass("IsNotSelectedFromCombobox", new Binding("!IsSelected"), null);

        var selectBehavior = new ExecuteCommandOnPointerPressedBehavior();
        // The binding sets no source, so it resolves against the entry's DataContext, which is the
        // item being shown.
        selectBehavior.Bind(ExecuteCommandBehaviorBase.CommandProperty, new Binding("SelectCommand"));
        Interaction.GetBehaviors(itemBorder).Add(selectBehavior);

        var nameText = new TextBlock();
        nameText.Classes.Add("Field");
        nameText.Classes.Add("ComboboxText");
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        // The resource is looked up from this control. If the key is missing or the value is not a
        // Thickness, the margin keeps its default.
        if (this.TryFindResource("GapComfortableLeft", out var textMargin) && textMargin is Thickness textThickness)
        {
            nameText.Margin = textThickness;
        }
        itemBorder.Child = nameText;
        itemGrid.Children.Add(itemBorder);

        var separator = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Height = 1
        };
        Grid.SetRow(separator, 1);
        if (this.TryFindResource("GapTightX", out var separatorMargin) && separatorMargin is Thickness separatorThickness)
        {
            separator.Margin = separatorThickness;
        }
        // A dynamic resource keeps the brush current if the resource changes later.
        separator.Bind(Border.BackgroundProperty, new DynamicResourceExtension("DefaultSepartorBrush"));
        if (this.TryFindResource("CornerRadiusControl", out var radius) && radius is CornerRadius cornerRadius)
        {
            separator.CornerRadius = cornerRadius;
        }
        itemGrid.Children.Add(separator);

        return itemGrid;
    }

    // Items panel of the selection drop-downs.
    private static Panel BuildItemsPanel()
    {
        // Entries stack vertically, each 37 px tall (36 for the name plus 1 for the separator),
        // plus any separator margin.
        return new StackPanel();
    }
}
