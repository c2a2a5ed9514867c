/*
 * Builds, in code, the editor controls for a table block: a "repeat over" row, a header row and
 * the body rows, each bound by name to the data context supplied by the surrounding templates.
 * Header cells and row cells are laid out by single-row uniform grids, so the cells of one row
 * share its width equally. Each header cell holds a marked-up label and a text box in one panel,
 * and the owner's IsSelected decides which of the two is visible. Localized text comes from
 * calling the localize markup extension directly, with a small service provider that reports the
 * target object and property.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Modules.Settings.ViewModels.Tabs.Printing;

namespace CytaVex.Modules.Settings.Views.Tabs.Printing;

public partial class DocumentTemplateEditorView : ReactiveUserControl<DocumentTemplateEditorViewModel>
{
    private Control BuildTableBlockEditor()
    {
        var panel = new StackPanel();
        ApplyGap(panel, StackPanel.SpacingProperty);

        var repeatRow = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        // The whole repeat row is visible only while the block's IsSelected is true.
        repeatRow.Bind(Visual.IsVisibleProperty, new Binding("IsSelected"));
        ApplyGap(repeatRow, Grid.ColumnSpacingProperty);
        panel.Children.Add(repeatRow);

        var repeatLabel = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(repeatLabel, 0);
        repeatLabel.Classes.Add("Meta");
        SetLocalized(repeatLabel, TextBlock.TextProperty, "BlockTableRepeatOver");
        repeatRow.Children.Add(repeatLabel);

        var repeatBox = new TextBox();
        Grid.SetColumn(repeatBox, 1);
        repeatBox.Classes.Add("BlockEdit");
        SetLocalized(repeatBox, TextBox.WatermarkProperty, "BlockTableRepeatExample");
        repeatBox.Bind(TextBox.TextProperty, new Binding("RepeatOver") { Mode = BindingMode.TwoWay });
        repeatRow.Children.Add(repeatBox);

        var headers = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(CreateSingleRowPanel),
            ItemTemplate = new FuncDataTemplate<CellVm>((_, _) => BuildHeaderCell())
        };
        headers.Bind(ItemsControl.ItemsSourceProperty, new Binding("Headers"));
        panel.Children.Add(headers);

        var rows = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<TableRowVm>((_, _) => BuildTableRow())
        };
        rows.Bind(ItemsControl.ItemsSourceProperty, new Binding("Rows"));
        panel.Children.Add(rows);

        var repeatsHint = new TextBlock();
        repeatsHint.Classes.Add("Meta");
        // The hint appears only while the block's Repeats value is true.
        repeatsHint.Bind(Visual.IsVisibleProperty, new Binding("Repeats"));
        SetLocalized(repeatsHint, TextBlock.TextProperty, "BlockTableRepeatsHint");
        panel.Children.Add(repeatsHint);

        return panel;
    }

    private Control BuildHeaderCell()
    {
        var cell = new Panel();

        var label = new TextBlock { TextWrapping = TextWrapping.Wrap };
        label.Classes.Add("DocumentMuted");
        // The "!" negates the bound value, so this label shows when the owner is not selected and
        // the editor below shows when it is; exactly one of the two overlaid controls is visible.
        label.Bind(Visual.IsVisibleProperty, new Binding("!Owner.IsSelected"));
        label.Bind(InlineMarkup.TextProperty, new Binding("Text"));
        // Tag names belong to the enclosing view's DataContext, not the cell's, so the relative
        // source climbs to the nearest UserControl ancestor to read them.
        label.Bind(InlineMarkup.NamesProperty, new Binding("DataContext.TagNames")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        cell.Children.Add(label);

        var editor = new TextBox();
        editor.Classes.Add("BlockEdit");
        editor.Classes.Add("DocumentMuted");
        editor.Bind(Visual.IsVisibleProperty, new Binding("Owner.IsSelected"));
        editor.Bind(TextBox.TextProperty, new Binding("Text") { Mode = BindingMode.TwoWay });
        cell.Children.Add(editor);

        return cell;
    }

    private Control BuildTableRow()
    {
        var row = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(CreateSingleRowPanel),
            ItemTemplate = new FuncDataTemplate<CellVm>((_, _) => BuildRowCell())
        };
        row.Bind(ItemsControl.ItemsSourceProperty, new Binding("Cells"));
        return row;
    }

    private static Panel CreateSingleRowPanel()
    {
        var grid = new UniformGrid();
        // Fixing Rows at 1 makes the UniformGrid put every item in one row with equal column
        // widths; for example, four cells get four columns, each a quarter of the width. The value
        // is set at template priority, not as a local value.
        grid.SetValue(UniformGrid.RowsProperty, 1, BindingPriority.Template);
        return grid;
    }

    private void ApplyGap(AvaloniaObject target, AvaloniaProperty property)
    {
        // If the GapTight resource cannot be found, the property keeps its default spacing.
        if (this.TryFindResource("GapTight", out var gap))
            target.SetValue(property, gap);
    }

    private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        // The extension returns either a binding, which is attached so the text keeps following
        // it, or a plain value, which is set once.
        object? value = new LanguageLocalizeExtension(key).ProvideValue(new ValueTargetProvider(target, property));
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }

    private sealed class ValueTargetProvider : IServiceProvider, IProvideValueTarget
    {
        public ValueTargetProvider(object targetObject, object targetProperty)
        {
            TargetObject = targetObject;
            TargetProperty = targetProperty;
        }

        public object TargetObject { get; }

        public object TargetProperty { get; }

        /// <summary>
        /// Only IProvideValueTarget is offered; a request for any other service gets null.
        /// </summary>
        public object? GetService(Type serviceType) =>
            serviceType == typeof(IProvideValueTarget) ? this : null;
    }
}
