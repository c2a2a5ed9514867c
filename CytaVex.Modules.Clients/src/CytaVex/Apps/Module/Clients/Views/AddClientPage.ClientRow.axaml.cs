/*
 * Builds a client list row in code: a 45-pixel band whose background switches to an accent tint on
 * hover, a name area that runs SelectCommand when pressed, edit and delete toolbar actions, and a
 * 1-pixel separator below. Name and the command bindings resolve against the row's own data
 * context. Every command parameter is instead the DataContext of the element named by
 * OwnerElementName, obtained through CreateOwnerContextBinding. CreateAction and ApplyValue attach
 * each action's localized label.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using Avalonia.Xaml.Interactions.Custom;
using Avalonia.Xaml.Interactivity;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Apps.Module.Clients.ViewModels;

namespace CytaVex.Apps.Module.Clients.Views;

/// <summary>
/// Code-behind for the AddClientPage.axaml user control.
/// </summary>
public partial class AddClientPage : ReactiveUserControl<AddClientViewModel>
{
    /// <summary>
    /// Element name that CreateOwnerContextBinding resolves, so row commands receive that element's
    /// DataContext rather than the row item.
    /// </summary>
    private const string OwnerElementName = "AddClientWindow";

    private static StackPanel BuildItemsPanel()
    {
        return new StackPanel();
    }

    private static StackPanel BuildSecondaryItemsPanel()
    {
        return new StackPanel();
    }

    private Control BuildClientRow()
    {
        // Row 0 holds the 45-pixel content band and row 1 the 1-pixel separator.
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
        rowBorder.Styles.Add(new Style(x => x.OfType<Border>())
        {
            Setters = { new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(TransparentWhite)) }
        });
        // Added after the base style, so while the pointer is over the border this setter takes
        // precedence over the transparent background. DynamicResourceExtension keeps the tint in
        // step with resource changes.
        rowBorder.Styles.Add(new Style(x => x.OfType<Border>().Class(":pointerover"))
        {
            Setters = { new Setter(Border.BackgroundProperty, new DynamicResourceExtension("AccentHoverTintBrush")) }
        });
        root.Children.Add(rowBorder);

        var rowGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        rowBorder.Child = rowGrid;

        // A non-null background, even a transparent one, lets the whole cell receive pointer
        // presses, not just the text glyphs.
        var nameArea = new Border
        {
            Background = new ImmutableSolidColorBrush(TransparentWhite),
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetColumn(nameArea, 0);
        var selectBehavior = new ExecuteCommandOnPointerPressedBehavior();
        selectBehavior.Bind(ExecuteCommandBehaviorBase.CommandProperty, new Binding("SelectCommand"));
        // The parameter is the owner element's DataContext rather than the row item.
        selectBehavior.Bind(ExecuteCommandBehaviorBase.CommandParameterProperty, CreateOwnerContextBinding());
        Interaction.GetBehaviors(nameArea).Add(selectBehavior);

        var nameText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        // Margins and other layout values come from static resources looked up once when the row
        // is built.
        nameText.SetValue(Layoutable.MarginProperty, FindStaticResource("GapDefaultLeft"));
        nameText.Classes.Add("Body");
        nameArea.Child = nameText;
        rowGrid.Children.Add(nameArea);

        var rowActions = new RowActions
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(rowActions, 1);
        rowActions.SetValue(Layoutable.MarginProperty, FindStaticResource("GapDefaultRight"));
        rowGrid.Children.Add(rowActions);

        // Children are added in display order, with edit before delete.
        var actionsPanel = new StackPanel();
        rowActions.Actions = actionsPanel;
        actionsPanel.Children.Add(CreateAction("EditIcon", "EditCommand", "Edit", false));
        actionsPanel.Children.Add(CreateAction("DeleteUnfilledIcon", "DeleteCommand", "Delete", true));

        var separator = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Height = 1
        };
        Grid.SetRow(separator, 1);
        separator.SetValue(Layoutable.MarginProperty, FindStaticResource("GapTightX"));
        // GetResourceObservable makes the separator brush follow later changes to that resource.
        separator.Bind(Border.BackgroundProperty, separator.GetResourceObservable("DefaultSepartorBrush"));
        separator.SetValue(Border.CornerRadiusProperty, FindStaticResource("CornerRadiusControl"));
        root.Children.Add(separator);

        return root;
    }

    private ToolbarAction CreateAction(string iconKey, string commandPath, string textKey, bool isDestructive)
    {
        var action = new ToolbarAction();
        action.SetValue(ToolbarAction.IconProperty, FindStaticResource(iconKey));
        // Non-destructive actions keep the control's default for IsDestructive.
        if (isDestructive)
        {
            action.IsDestructive = true;
        }
        // The command path resolves on the row's data context, while the parameter comes from the
        // owner element.
        action.Bind(ToolbarAction.CommandProperty, new Binding(commandPath));
        action.Bind(ToolbarAction.CommandParameterProperty, CreateOwnerContextBinding());
        // ProvideValue is called without a service provider. Its result may be either a binding or
        // a plain value, so ApplyValue handles both cases.
        ApplyValue(action, ToolbarAction.TextProperty, new LanguageLocalizeExtension(textKey).ProvideValue(null!));
        return action;
    }

    private static Binding CreateOwnerContextBinding()
    {
        // Each call returns a new Binding instance, so one binding object is never shared between
        // two targets.
        return new Binding("DataContext") { ElementName = OwnerElementName };
    }

    private static void ApplyValue(AvaloniaObject target, AvaloniaProperty property, object? value)
    {
        // A binding result is bound so that the target tracks later updates. Any other value,
        // including null, is assigned once with SetValue.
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
