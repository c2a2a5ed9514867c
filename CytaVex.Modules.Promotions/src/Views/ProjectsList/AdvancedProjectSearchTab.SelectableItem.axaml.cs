/*
 * Builds in code the item template and items panel for a selectable list in the search tab. Each
 * item is a two-row grid: a name row whose style classes follow IsSelected and whose pointer press
 * runs SelectCommand, then a thin separator row.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Xaml.Interactions.Custom;
using Avalonia.Xaml.Interactivity;

namespace CytaVex.Modules.Promotions.Views.ProjectsList;

public partial class AdvancedProjectSearchTab : UserControl
{
    /// <summary>
    /// The template ignores the item it receives, so the bindings below resolve against the
    /// DataContext the list gives each built item.
    /// </summary>
    private IDataTemplate CreateSelectableItemTemplate() =>
        new FuncDataTemplate<object>((_, _) => BuildSelectableItem());

    private static ITemplate<Panel?> CreateItemsPanelTemplate() =>
        new FuncTemplate<Panel?>(() => new StackPanel());

    private Grid BuildSelectableItem()
    {
        // Two rows, in pixels: 36 for the item and 1 for the separator.
        var grid = new Grid
        {
            RowDefinitions = new RowDefinitions("36,1")
        };

        var itemBorder = new Border
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetRow(itemBorder, 0);
        // The second binding negates the first, so exactly one of these classes is applied at a
        // time.
        itemBorder.BindClass("IsSelectedFromCombobox", new Binding("IsSelected"), null);
        itemBorder.BindClass("IsNotSelectedFromCombobox", new Binding("!IsSelected"), null);

        var selectBehavior = new ExecuteCommandOnPointerPressedBehavior();
        // Because the binding is anchored to itemBorder, each press runs the pressed item's own
        // SelectCommand.
        selectBehavior.Bind(ExecuteCommandBehaviorBase.CommandProperty, new Binding("SelectCommand"), itemBorder);
        Interaction.GetBehaviors(itemBorder).Add(selectBehavior);

        var nameText = new TextBlock();
        nameText.Classes.Add("Field");
        nameText.Classes.Add("ComboboxText");
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        // The resource is looked up from the tab, not the item; if it is missing or not a
        // Thickness, the default margin stays.
        if (this.FindResource("GapComfortableLeft") is Thickness nameMargin)
        {
            nameText.Margin = nameMargin;
        }
        itemBorder.Child = nameText;
        grid.Children.Add(itemBorder);

        var separator = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Height = 1d
        };
        Grid.SetRow(separator, 1);
        if (this.FindResource("GapTightX") is Thickness separatorMargin)
        {
            separator.Margin = separatorMargin;
        }
        // A resource observable keeps the background in step if the brush resource changes later.
        separator.Bind(Border.BackgroundProperty, separator.GetResourceObservable("DefaultSepartorBrush"));
        if (this.FindResource("CornerRadiusControl") is CornerRadius cornerRadius)
        {
            separator.CornerRadius = cornerRadius;
        }
        grid.Children.Add(separator);

        return grid;
    }
}
