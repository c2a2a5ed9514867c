/*
 * Builds, in code, the items panel and item templates for a selectable list whose items expose
 * Name, EntityType, IsSelected and SelectCommand. Each template creates a grid with a 36-pixel row
 * holding a pressable border around a text block, and a 1-pixel separator row below it. The text
 * comes from either a plain Name binding or a localized EntityType binding. Spacing and shape
 * values are read once from this control's resources, while the separator brush stays a dynamic
 * resource.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Xaml.Interactions.Custom;
using Avalonia.Xaml.Interactivity;
using CytaVex.Apps.MVVM.Extensions;

namespace CytaVex.Modules.Promotions.Views.ProjectsList;

public partial class AdvancedProjectSearchTab : UserControl
{
    private void InitializeComponent()
        => AvaloniaXamlLoader.Load(this);

    private static FuncTemplate<Panel?> CreateItemsPanelTemplate()
        => new(() => new StackPanel());

    private FuncDataTemplate<object> CreateEntityTypeItemTemplate()
        => new((_, _) => CreateSelectableItem(SetLocalizedEntityType));

    private FuncDataTemplate<object> CreateNameItemTemplate()
        => new((_, _) => CreateSelectableItem(text => text.Bind(TextBlock.TextProperty, new Binding("Name"))));

    private static void SetLocalizedEntityType(TextBlock text)
    {
        // The extension is given no service provider, and its result may be a binding or a plain
        // value, so both cases are handled below.
        var value = new LanguageLocalizeExtension(new Binding("EntityType")).ProvideValue(null!);
        if (value is IBinding binding)
            text.Bind(TextBlock.TextProperty, binding);
        else
            text.Text = value?.ToString();
    }

    private Grid CreateSelectableItem(Action<TextBlock> bindText)
    {
        var grid = new Grid
        {
            RowDefinitions = new RowDefinitions("36,1")
        };

        var item = new Border
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetRow(item, 0);
        // Two classes bound to opposite values of IsSelected let styles target the selected and
        // unselected states separately.
        item.BindClass("IsSelectedFromCombobox", new Binding("IsSelected"), null!);
        item.BindClass("IsNotSelectedFromCombobox", new Binding("!IsSelected"), null!);

        var selectBehavior = new ExecuteCommandOnPointerPressedBehavior();
        // The binding resolves against the item's data context, so pressing an item runs that
        // item's own SelectCommand.
        selectBehavior.Bind(ExecuteCommandBehaviorBase.CommandProperty, new Binding("SelectCommand"));
        Interaction.GetBehaviors(item).Add(selectBehavior);

        var text = new TextBlock();
        text.Classes.Add("Field");
        text.Classes.Add("ComboboxText");
        bindText(text);
        ApplyResource<Thickness>("GapComfortableLeft", margin => text.Margin = margin);
        item.Child = text;
        grid.Children.Add(item);

        var separator = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Height = 1d
        };
        Grid.SetRow(separator, 1);
        ApplyResource<Thickness>("GapTightX", margin => separator.Margin = margin);
        // Kept dynamic so the separator brush follows resource changes, unlike the values applied
        // once through ApplyResource.
        separator.Bind(Border.BackgroundProperty, new DynamicResourceExtension("DefaultSepartorBrush"));
        ApplyResource<CornerRadius>("CornerRadiusControl", radius => separator.CornerRadius = radius);
        grid.Children.Add(separator);

        return grid;
    }

    private void ApplyResource<T>(string key, Action<T> apply)
    {
        // Looks the key up from this control, and a missing key or a value of another type leaves
        // the target property unchanged.
        if (this.TryFindResource(key, out var value) && value is T typed)
            apply(typed);
    }
}
