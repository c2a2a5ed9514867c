/*
 * Builds in code the visual for one cashier row: a 45-pixel content row whose background tints
 * while hovered, with a 1-pixel separator below it. Pressing the left part runs SelectCommand, and
 * the right part holds edit and delete actions inside a RowActions control. Each command is bound
 * by path with no explicit source, and each command parameter is the data context of the element
 * named by WindowElementName. Margins, icons and corner radius come from FindResource, so those
 * keys must be reachable from this page when BuildCashierItem runs.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Immutable;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using Avalonia.Xaml.Interactions.Custom;
using Avalonia.Xaml.Interactivity;
using ReactiveUI;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Cashier.ViewModels;

namespace CytaVex.Modules.Cashier.Views;

public partial class AddCashierPage : ReactiveUserControl<AddCashierViewModel>
{
    /// <summary>
    /// Used as ElementName in the command-parameter bindings; if no element with this name can be
    /// found from the row, those parameter bindings resolve nothing.
    /// </summary>
    private const string WindowElementName = "AddCashierWindow";

    private Control BuildCashierItem()
    {
        // Row 0 is the 45-pixel content row and row 1 holds the 1-pixel separator, so each item is
        // 46 pixels tall.
        var root = new Grid
        {
            RowDefinitions = new RowDefinitions
            {
                new RowDefinition(new GridLength(45, GridUnitType.Pixel)),
                new RowDefinition(new GridLength(1, GridUnitType.Pixel))
            }
        };

        var rowBorder = new Border
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetRow(rowBorder, 0);
        // The default style sets a transparent background; the second style matches only while the
        // pointer is over the border and replaces it with the hover tint.
        rowBorder.Styles.Add(new Style(x => x.OfType<Border>())
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(Colors.Transparent))
            }
        });
        rowBorder.Styles.Add(new Style(x => x.OfType<Border>().Class(":pointerover"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("AccentHoverTintBrush"))
            }
        });
        root.Children.Add(rowBorder);

        // The star column gives the name all remaining width, and the auto column sizes to the
        // action buttons.
        var rowGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        rowBorder.Child = rowGrid;

        // A transparent background, unlike a null one, keeps the whole cell hit-testable, so
        // pressing empty space beside the name still selects.
        var selectBorder = new Border
        {
            Background = new ImmutableSolidColorBrush(Colors.Transparent),
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetColumn(selectBorder, 0);

        var selectBehavior = new ExecuteCommandOnPointerPressedBehavior();
        selectBehavior.Bind(ExecuteCommandBehaviorBase.CommandProperty, new Binding("SelectCommand"));
        selectBehavior.Bind(ExecuteCommandBehaviorBase.CommandParameterProperty,
            new Binding("DataContext") { ElementName = WindowElementName });
        Interaction.GetBehaviors(selectBorder).Add(selectBehavior);
        rowGrid.Children.Add(selectBorder);

        // The cast unboxes the resource; if the key is missing or is not a Thickness, it throws
        // here.
        var nameText = new TextBlock
        {
            Margin = (Thickness)this.FindResource("GapDefaultLeft")!,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        nameText.Classes.Add("Body");
        selectBorder.Child = nameText;

        var rowActions = new RowActions
        {
            Margin = (Thickness)this.FindResource("GapDefaultRight")!,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(rowActions, 1);
        rowGrid.Children.Add(rowActions);

        var actionsPanel = new StackPanel();
        rowActions.Actions = actionsPanel;

        // Only the delete action is marked destructive; edit passes false.
        actionsPanel.Children.Add(CreateAction("EditIcon", "EditCommand", "Edit", false));
        actionsPanel.Children.Add(CreateAction("DeleteUnfilledIcon", "DeleteCommand", "Delete", true));

        var separator = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = (Thickness)this.FindResource("GapTightX")!,
            Height = 1,
            CornerRadius = (CornerRadius)this.FindResource("CornerRadiusControl")!
        };
        Grid.SetRow(separator, 1);
        // Bound as a dynamic resource, so the brush follows resource changes after the row is
        // built.
        separator.Bind(Border.BackgroundProperty, new DynamicResourceExtension("DefaultSepartorBrush"));
        root.Children.Add(separator);

        return root;
    }

    /// <summary>
    /// Example: ("EditIcon", "EditCommand", "Edit", false) gives a non-destructive action with the
    /// EditIcon resource, bound to EditCommand, with text localized from the "Edit" key.
    /// </summary>
    private ToolbarAction CreateAction(string iconKey, string commandPath, string textKey, bool isDestructive)
    {
        var action = new ToolbarAction();
        action.SetValue(ToolbarAction.IconProperty, this.FindResource(iconKey));
        if (isDestructive)
        {
            action.IsDestructive = true;
        }
        action.Bind(ToolbarAction.CommandProperty, new Binding(commandPath));
        action.Bind(ToolbarAction.CommandParameterProperty,
            new Binding("DataContext") { ElementName = WindowElementName });
        SetLocalized(action, ToolbarAction.TextProperty, textKey);
        return action;
    }

    private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        // The extension is asked for its value with no service provider; a binding result is
        // attached with Bind, and any other value is set once as a fixed value.
        object value = new LanguageLocalizeExtension(key).ProvideValue(null!);
        if (value is IBinding binding)
        {
            target.Bind(property, binding);
        }
        else
        {
            target.SetValue(property, value);
        }
    }
}
