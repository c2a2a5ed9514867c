/*
 * Builds the visual template for one client row in code. The row is 45 pixels high, with the
 * client name and edit and delete actions, and a one-pixel separator sits below it. Pressing the
 * name area runs the bound SelectCommand, and each action runs its own bound command. Every
 * command gets as its parameter the DataContext of the element named "AddClientWindow". Resources
 * are looked up on this control first and then on the application, and SetOrBind applies each one
 * as either a binding or a plain value.
 */
using System;
using System.ComponentModel.Design;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using Avalonia.Xaml.Interactions.Custom;
using Avalonia.Xaml.Interactivity;
using CytaVex.Apps.Module.Clients.ViewModels;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;

namespace CytaVex.Apps.Module.Clients.Views;

public partial class AddClientPage : ReactiveUserControl<AddClientViewModel>
{
    /// <summary>
    /// The alpha byte is zero, so the colour is invisible, but a border painted with it still has a
    /// background and so still takes pointer input across its whole area.
    /// </summary>
    private const uint TransparentWhite = 0x00FFFFFF;

    /// <summary>
    /// Holds no services and is shared by every call; it is only passed as the provider to
    /// LanguageLocalizeExtension.ProvideValue.
    /// </summary>
    private static readonly IServiceProvider EmptyServices = new ServiceContainer();

    private Control BuildClientItem()
    {
        var clientBorder = new Border
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetRow(clientBorder, 0);
        clientBorder.Styles.Add(new Style(x => x.OfType<Border>())
        {
            Setters = { new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(TransparentWhite)) }
        });
        // This style is added after the transparent base style, so the hover tint replaces it only
        // while the pointer is over the row. The tint is a dynamic resource, so it follows
        // resource changes.
        clientBorder.Styles.Add(new Style(x => x.OfType<Border>().Class(":pointerover"))
        {
            Setters = { new Setter(Border.BackgroundProperty, new DynamicResourceExtension("AccentHoverTintBrush")) }
        });

        // The name column takes all remaining width and the actions column sizes to its content.
        var rowGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };

        var nameArea = new Border
        {
            Background = new ImmutableSolidColorBrush(TransparentWhite),
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetColumn(nameArea, 0);

        var selectBehavior = new ExecuteCommandOnPointerPressedBehavior();
        selectBehavior.Bind(ExecuteCommandBehaviorBase.CommandProperty, new Binding("SelectCommand"));
        // The parameter is the page's DataContext found by element name, not the row item's own
        // DataContext.
        selectBehavior.Bind(ExecuteCommandBehaviorBase.CommandParameterProperty, PageDataContextBinding());
        Interaction.GetBehaviors(nameArea).Add(selectBehavior);

        var nameText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        // The resource may be missing or may be a binding, so it goes through SetOrBind rather
        // than a plain assignment.
        SetOrBind(nameText, Layoutable.MarginProperty, FindStaticResource("GapDefaultLeft"));
        nameText.Classes.Add("Body");
        nameArea.Child = nameText;
        rowGrid.Children.Add(nameArea);

        var rowActions = new RowActions { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(rowActions, 1);
        SetOrBind(rowActions, Layoutable.MarginProperty, FindStaticResource("GapDefaultRight"));

        var actionsPanel = new StackPanel();
        actionsPanel.Children.Add(BuildToolbarAction("EditIcon", "EditCommand", "Edit", false));
        actionsPanel.Children.Add(BuildToolbarAction("DeleteUnfilledIcon", "DeleteCommand", "Delete", true));
        rowActions.Actions = actionsPanel;
        rowGrid.Children.Add(rowActions);

        clientBorder.Child = rowGrid;

        var separator = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Height = 1
        };
        Grid.SetRow(separator, 1);
        SetOrBind(separator, Layoutable.MarginProperty, FindStaticResource("GapTightX"));
        separator.Bind(Border.BackgroundProperty, new DynamicResourceExtension("DefaultSepartorBrush"));
        SetOrBind(separator, Border.CornerRadiusProperty, FindStaticResource("CornerRadiusControl"));

        // Row 0 (45 pixels) holds clientBorder and row 1 (1 pixel) holds the separator; both were
        // placed by the Grid.SetRow calls above.
        var root = new Grid { RowDefinitions = new RowDefinitions("45,1") };
        root.Children.Add(clientBorder);
        root.Children.Add(separator);
        return root;
    }

    private ToolbarAction BuildToolbarAction(string iconKey, string commandPath, string textKey, bool isDestructive)
    {
        var action = new ToolbarAction();
        SetOrBind(action, ToolbarAction.IconProperty, FindStaticResource(iconKey));
        // The flag is only ever set to true here; non-destructive actions keep the control's
        // default.
        if (isDestructive)
        {
            action.IsDestructive = true;
        }
        action.Bind(ToolbarAction.CommandProperty, new Binding(commandPath));
        action.Bind(ToolbarAction.CommandParameterProperty, PageDataContextBinding());
        // The localized text is resolved once, when the row is built. ProvideValue may return a
        // binding or a value, so SetOrBind handles both.
        SetOrBind(action, ToolbarAction.TextProperty, new LanguageLocalizeExtension(textKey).ProvideValue(EmptyServices));
        return action;
    }

    /// <summary>
    /// A new binding is created on each call. ElementName is resolved in this control's name scope,
    /// which is held only weakly.
    /// </summary>
    private Binding PageDataContextBinding() => new("DataContext")
    {
        ElementName = "AddClientWindow",
        NameScope = new WeakReference<INameScope?>(NameScope.GetNameScope(this))
    };

    /// <summary>
    /// Returns null when the key is found neither on this control's resource chain nor on the
    /// current application, or when there is no application.
    /// </summary>
    private object? FindStaticResource(string key) =>
        this.TryFindResource(key, out var value) ? value : Application.Current?.FindResource(key);

    private static void SetOrBind(AvaloniaObject target, AvaloniaProperty property, object? value)
    {
        // Bindings are attached so the property tracks their source; any other value, including
        // null, is set directly.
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
