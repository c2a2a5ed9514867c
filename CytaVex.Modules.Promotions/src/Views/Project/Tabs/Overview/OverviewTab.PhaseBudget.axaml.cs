/*
 * Builds, in code, one grid row of a phase's budget figures: a trimmed phase name followed by four
 * right-aligned amounts. Each cell binds by property name to the row's inherited data context, and
 * AddAmountCell is called once per amount column.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Overview;

public partial class OverviewTab : ReactiveUserControl<OverviewTabViewModel>
{
    private Grid BuildPhaseBudgetRow()
    {
        // The name column takes one share of width and each amount column 1.1 shares, so 540 px of
        // free width gives 100 px for the name and 110 px per amount.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,1.1*,1.1*,1.1*,1.1*")
        };

        // If either resource is missing or of another type, the grid keeps its default spacing or
        // margin.
        if (this.TryFindResource("GapSection", out var columnSpacing) && columnSpacing is double spacing)
            grid.ColumnSpacing = spacing;
        if (this.TryFindResource("GapTightBottom", out var margin) && margin is Thickness thickness)
            grid.Margin = thickness;

        var phaseName = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        phaseName.Classes.Add("Body");
        phaseName.Bind(TextBlock.TextProperty, new Binding("PhaseName"));
        Grid.SetColumn(phaseName, 0);
        grid.Children.Add(phaseName);

        AddAmountCell(grid, 1, "BudgetText");
        AddAmountCell(grid, 2, "CommittedText");
        AddAmountCell(grid, 3, "InvoicedText");
        AddAmountCell(grid, 4, "PaidText");

        return grid;
    }

    private static void AddAmountCell(Grid grid, int column, string path)
    {
        var amount = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        };
        amount.Classes.Add("Meta");
        // The binding has no explicit source, so it resolves against the data context the row
        // inherits.
        amount.Bind(TextBlock.TextProperty, new Binding(path));
        Grid.SetColumn(amount, column);
        grid.Children.Add(amount);
    }
}
