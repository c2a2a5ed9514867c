/*
 * Builds in code the Avalonia templates this view uses: a stacked items panel, text templates for
 * localized values and labels, and selectable rows for projects and clients. Each row template
 * makes a fresh grid. Pressing its upper cell runs a command from the data context of the
 * enclosing Popup, with the row's item as the parameter. Its lower cell draws a thin separator. A
 * missing margin or corner radius resource leaves that property at its default.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Cashier.ViewModels;
using Parlot.Fluent;
using ReactiveUI;
using Avalonia.Xaml.Interactivity;
using Avalonia.Xaml.Interactions.Custom;
using Avalonia.Controls.ApplicationLifetimes;
using System.Linq.Expressions;

namespace CytaVex.Modules.Cashier.Views;


public partial class FilterCashierFields : UserControl, IScreen
{
    private static FuncTemplate<Panel?> CreateItemsPanelTemplate()
    {
        return new FuncTemplate<Panel?>(() => new StackPanel());
    }

    private FuncDataTemplate<object?> CreateProjectItemTemplate()
    {
        // The template lambda ignores its arguments, because the item reaches the row through the
        // inherited data context.
        return new FuncDataTemplate<object?>((_, _) => CreateSelectableRow("SelectProjectCommand", "Name"));
    }

    private FuncDataTemplate<object?> CreateClientItemTemplate()
    {
        return new FuncDataTemplate<object?>((_, _) => CreateSelectableRow("SelectClientCommand", "FullName"));
    }

    private static FuncDataTemplate<object?> CreateLocalizedTextTemplate()
    {
        return new FuncDataTemplate<object?>((_, _) =>
        {
            var textBlock = new TextBlock();
            // An empty binding means the current item, and no service provider is given. The
            // result may be a binding or a plain value.
            var localized = new LanguageLocalizeExtension(new Binding()).ProvideValue(null!);
            if (localized is IBinding binding)
            {
                textBlock.Bind(TextBlock.TextProperty, binding);
            }
            else
            {
                // A plain value is written once and does not follow later changes.
                textBlock.Text = localized?.ToString();
            }
            return textBlock;
        });
    }

    private static FuncDataTemplate<object?> CreateLabelTemplate()
    {
        return new FuncDataTemplate<object?>((_, _) =>
        {
            var textBlock = new TextBlock();
            textBlock.Bind(TextBlock.TextProperty, new Binding("Label"));
            return textBlock;
        });
    }

    private Control CreateSelectableRow(string commandName, string textPath)
    {
        // The item row is 45 pixels high and the separator row is 1 pixel high.
        var grid = new Grid
        {
            RowDefinitions = new RowDefinitions("45,1")
        };

        var itemBorder = new Border
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetRow(itemBorder, 0);
        itemBorder.Classes.Add("HasBluePointerOver");

        var behavior = new ExecuteCommandOnPointerPressedBehavior();
        // The row's own data context is the item, so the command is looked up on the ancestor
        // Popup. For example, "SelectClientCommand" gives the path
        // "DataContext.SelectClientCommand".
        behavior.Bind(ExecuteCommandBehaviorBase.CommandProperty, new Binding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Popup) }
        });
        // An empty binding passes the row's item as the command parameter.
        behavior.Bind(ExecuteCommandBehaviorBase.CommandParameterProperty, new Binding());
        Interaction.GetBehaviors(itemBorder).Add(behavior);

        var textBlock = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        textBlock.Bind(TextBlock.TextProperty, new Binding(textPath));
        // If the key is not found or is not a Thickness, the margin stays at its default.
        if (this.FindResource("GapDefaultLeft") is Thickness textMargin)
        {
            textBlock.Margin = textMargin;
        }
        textBlock.Classes.Add("Body");
        itemBorder.Child = textBlock;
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
        // A dynamic resource lets the brush follow resource changes such as a theme switch.
        separator.Bind(Border.BackgroundProperty, new DynamicResourceExtension("DefaultSepartorBrush"));
        if (this.FindResource("CornerRadiusControl") is CornerRadius cornerRadius)
        {
            separator.CornerRadius = cornerRadius;
        }
        grid.Children.Add(separator);

        return grid;
    }
}
