/*
 * Builds, in code, the items panel and item templates for a selectable list: items stack
 * vertically, and each data item becomes a grid with a clickable, state-styled text row above a
 * thin separator. The two data templates differ only in how the text is filled. One shows a
 * localized EntityType and the other binds Name. Both delegate layout, styling and click handling
 * to CreateSelectableItem.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.ReactiveUI;
using Avalonia.Xaml.Interactions.Custom;
using Avalonia.Xaml.Interactivity;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Promotions.ViewModels;

namespace CytaVex.Modules.Promotions.Views;

public partial class AdvancedProjectSearch : ReactiveUserControl<AdvancedProjectSearchViewModel>
{
    public AdvancedProjectSearch()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// A fresh StackPanel is created each time the template is applied.
    /// </summary>
    private static ITemplate<Panel?> CreateItemsPanel() =>
        new FuncTemplate<Panel?>(() => new StackPanel());

    private static IDataTemplate CreateEntityTypeItemTemplate() =>
        new FuncDataTemplate<object>((_, _) => CreateSelectableItem(text =>
        {
            // The extension's result is either a binding, attached so the text follows the bound
            // value, or a string, set once. Any other result leaves the text null.
            var localized = new LanguageLocalizeExtension(new Binding("EntityType")).ProvideValue(null!);
            if (localized is IBinding binding)
            {
                text.Bind(TextBlock.TextProperty, binding);
            }
            else
            {
                text.Text = localized as string;
            }
        }));

    private static IDataTemplate CreateNameItemTemplate() =>
        new FuncDataTemplate<object>((_, _) => CreateSelectableItem(text =>
            text.Bind(TextBlock.TextProperty, new Binding("Name"))));

    /// <summary>
    /// The callback lets each template decide how the text is filled. Row 0 is a 36 px item and row
    /// 1 is a 1 px separator.
    /// </summary>
    private static Control CreateSelectableItem(Action<TextBlock> bindText)
    {
        var grid = new Grid
        {
            RowDefinitions = new RowDefinitions
            {
                new RowDefinition(new GridLength(36, GridUnitType.Pixel)),
                new RowDefinition(new GridLength(1, GridUnitType.Pixel)),
            },
        };

        var item = new Border
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
        };
        Grid.SetRow(item, 0);
        // One class binds IsSelected and the other its negation, so exactly one applies at a time
        // and styles can target either state.
        item.BindClass("IsSelectedFromCombobox", new Binding("IsSelected"), null);
        item.BindClass("IsNotSelectedFromCombobox", new Binding("!IsSelected"), null);

        // Pressing anywhere on the stretched border runs the data item's SelectCommand.
        var select = new ExecuteCommandOnPointerPressedBehavior();
        select.Bind(ExecuteCommandBehaviorBase.CommandProperty, new Binding("SelectCommand"));
        Interaction.GetBehaviors(item).Add(select);

        var text = new TextBlock();
        text.Classes.Add("Field");
        text.Classes.Add("ComboboxText");
        bindText(text);
        // Dynamic resources keep margins and brushes in step with resource changes at runtime.
        text.Bind(Layoutable.MarginProperty, new DynamicResourceExtension("GapComfortableLeft"));
        item.Child = text;
        grid.Children.Add(item);

        // The 1 px height matches the second grid row.
        var separator = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Height = 1,
        };
        Grid.SetRow(separator, 1);
        separator.Bind(Layoutable.MarginProperty, new DynamicResourceExtension("GapTightX"));
        separator.Bind(Border.BackgroundProperty, new DynamicResourceExtension("DefaultSepartorBrush"));
        separator.Bind(Border.CornerRadiusProperty, new DynamicResourceExtension("CornerRadiusControl"));
        grid.Children.Add(separator);

        return grid;
    }
}
