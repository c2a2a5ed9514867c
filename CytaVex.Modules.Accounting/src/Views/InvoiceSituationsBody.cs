/*
 * Builds its whole layout in code: a heading that combines two bound texts, then one three-column
 * row per situation. Every value reaches it through bindings on the DataContext's LinkedText,
 * TotalText and Situations properties, so nothing has to be pushed in from code.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Purchases;

namespace CytaVex.Modules.Accounting.Views;

/// <summary>
/// The reconciliation tab of a purchase invoice's sheet: the work situations reconciled against it
/// (<see cref="ViewModels.InvoiceSituationsViewModel"/>), each with its amount and the part linked.
/// </summary>
public class InvoiceSituationsBody : UserControl
{
    public InvoiceSituationsBody()
    {
        var linked = new TextBlock { Classes = { "BodyStrong" } };
        // The localized label is read once, when the control is built, and joined into the format
        // string, so a later language change does not update it; the bound texts fill {0} and {1`
        // in that order.
        linked.Bind(TextBlock.TextProperty, new MultiBinding
        {
            StringFormat = LanguageLocalizer.Instance["ReconciledSituations"] + " : {0} / {1}",
            Bindings = { new Binding("LinkedText"), new Binding("TotalText") }
        });

        var rows = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<ReconciledSituationDto>((situation, _) =>
            {
                // The description column takes whatever width is left, and the two amounts get
                // fixed 130-pixel columns, right-aligned so their figures line up from row to row.
                var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,130,130") };
                // A null item does not throw: each null-conditional part becomes empty text, and
                // the amounts below fall back to zero.
                Cell(grid, 0, $"{situation?.OrderNumber} · n° {situation?.Number} · {situation?.Date.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture)}", TextAlignment.Left);
                Cell(grid, 1, Money.Exact(situation?.SituationAmount ?? 0), TextAlignment.Right);
                Cell(grid, 2, Money.Exact(situation?.LinkedAmount ?? 0), TextAlignment.Right);
                return grid;
            })
        };
        rows.Bind(ItemsControl.ItemsSourceProperty, new Binding("Situations"));

        Content = new StackPanel { Margin = new Avalonia.Thickness(16), Spacing = 8, Children = { linked, rows } };
    }

    /// <summary>
    /// Puts one Body-styled, vertically centred text into the given column of a row's grid.
    /// </summary>
    private static void Cell(Grid grid, int column, string text, TextAlignment alignment)
    {
        var cell = new TextBlock { Classes = { "Body" }, Text = text, TextAlignment = alignment, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(cell, column);
        grid.Children.Add(cell);
    }
}
