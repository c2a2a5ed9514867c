/*
 * Builds the read-only data grid that lists the forecast lines of one expandable group. The grid
 * binds to IsExpanded and Lines on the data context it inherits, and each row is a
 * CashFlowLineRow. Date, label and owner are plain text columns. Status and amount use cell
 * templates that read resources through FindResource each time a cell is built. A final
 * fixed-width column holds the action cell.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

public partial class CashFlowForecastPage : ReactiveUserControl<CashFlowForecastViewModel>
{
    /// <summary>
    /// Because these bindings have no explicit source, the grid shows or hides itself by following
    /// IsExpanded and takes its rows from Lines on its inherited data context.
    /// </summary>
    DataGrid BuildLinesGrid()
    {
        var grid = new DataGrid
        {
            Classes = { "RowDetails" },
            IsReadOnly = true,
            [!global::Avalonia.Visual.IsVisibleProperty] = new Binding("IsExpanded"),
            [!DataGrid.ItemsSourceProperty] = new Binding("Lines"),
        };

        // The star width lets the date column take whatever space is left after the auto-sized
        // columns. Its gray foreground follows the resource through an observable, so it updates
        // if the resource changes.
        grid.Columns.Add(new DataGridTextColumn
        {
            Header = "Date".Localize(),
            Width = new DataGridLength(1, DataGridLengthUnitType.Star),
            [!DataGridTextColumn.ForegroundProperty] = this.GetResourceObservable("GrayBrush").ToBinding(),
            Binding = new Binding("DateText"),
        });

        grid.Columns.Add(new DataGridTextColumn
        {
            Header = "Label".Localize(),
            Width = DataGridLength.Auto,
            MinWidth = 250,
            Binding = new Binding("Label"),
        });

        grid.Columns.Add(new DataGridTextColumn
        {
            Header = "Owner".Localize(),
            Width = DataGridLength.Auto,
            MinWidth = 210,
            [!DataGridTextColumn.ForegroundProperty] = this.GetResourceObservable("GrayBrush").ToBinding(),
            Binding = new Binding("PartyName"),
        });

        // Each cell gets its own panel with two chips. Both, one or neither can be visible, so a
        // line that is neither overdue nor estimated shows an empty cell.
        grid.Columns.Add(new DataGridTemplateColumn
        {
            Header = "Status".Localize(),
            Width = DataGridLength.Auto,
            MinWidth = 190,
            CellTemplate = new FuncDataTemplate<CashFlowLineRow>((_, _) =>
            {
                // GapTight must resolve to a double, because the result is unboxed directly to set
                // the spacing.
                var stack = new StackPanel { Orientation = Orientation.Horizontal, Spacing = (double)this.FindResource("GapTight")!, HorizontalAlignment = HorizontalAlignment.Left };
                stack.Children.Add(new Border
                {
                    Classes = { "Chip", "ChipDanger" },
                    [!global::Avalonia.Visual.IsVisibleProperty] = new Binding("IsOverdue"),
                    Child = new TextBlock { Text = "Overdue".Localize() },
                });
                stack.Children.Add(new Border
                {
                    Classes = { "Chip", "ChipWarn" },
                    [!global::Avalonia.Visual.IsVisibleProperty] = new Binding("IsEstimated"),
                    Child = new TextBlock { Text = "EstimatedDate".Localize() },
                });
                return stack;
            }),
        });

        grid.Columns.Add(new DataGridTemplateColumn
        {
            Header = "Amount".Localize(),
            Width = DataGridLength.Auto,
            MinWidth = 150,
            CellTemplate = new FuncDataTemplate<CashFlowLineRow>((_, _) =>
            {
                // The row supplies only a brush key, and the KeyToBrush converter turns it into
                // the foreground. If that resource is not an IValueConverter, the as-cast leaves
                // the binding without a converter.
                return new TextBlock
                {
                    [!TextBlock.ForegroundProperty] = new Binding("AmountBrushKey")
                    {
                        Converter = this.FindResource("KeyToBrush")! as IValueConverter
                    },
                    [!TextBlock.TextProperty] = new Binding("AmountText"),
                };
            }),
        });

        // The action column has no header and a fixed 70-pixel width. Its cells carry the
        // clickable style class.
        grid.Columns.Add(new DataGridTemplateColumn
        {
            CellStyleClasses = { "IsClickAbleElement" },
            Width = new DataGridLength(70),
            CellTemplate = new FuncDataTemplate<CashFlowLineRow>((_, _) =>
            {
                // The template calls BuildActionCell once for every cell, so no two rows share a
                // control.
                return BuildActionCell();
            }),
        });

        return grid;
    }

    /// <summary>The action cell of a forecast line: the button that opens the line's document.</summary>
    private static Control BuildActionCell() => BuildOpenLineButton(null!);
}
