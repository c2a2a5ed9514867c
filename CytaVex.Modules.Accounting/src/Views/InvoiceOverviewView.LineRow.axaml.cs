/*
 * Builds one invoice-line row in code: a five-column grid of text cells, each bound by path to
 * whatever DataContext the row inherits.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

public partial class InvoiceOverviewView : ReactiveUserControl<InvoiceOverviewViewModel>
{
    // Row of an invoice line: designation, quantity, unit price, VAT and total.
    private static Control BuildInvoiceLineRow()
    {
        // The star column takes the leftover width so the designation can wrap, while fixed widths
        // keep numeric values aligned between rows.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,110,130,70,140")
        };
        // Binding to the resource observable, not a one-time lookup, picks up GapTightY once the
        // grid joins a tree that defines it.
        grid.Bind(Layoutable.MarginProperty, grid.GetResourceObservable("GapTightY"));

        var designation = CreateMetaCell(0, "Designation");
        designation.TextWrapping = TextWrapping.Wrap;
        grid.Children.Add(designation);

        var quantity = CreateMetaCell(1, "QuantityText");
        quantity.TextAlignment = TextAlignment.Right;
        grid.Children.Add(quantity);

        var unitPrice = CreateMetaCell(2, "UnitPriceText");
        unitPrice.TextAlignment = TextAlignment.Right;
        grid.Children.Add(unitPrice);

        var vat = CreateMetaCell(3, "VatText");
        vat.TextAlignment = TextAlignment.Right;
        grid.Children.Add(vat);

        var total = CreateMetaCell(4, "TotalText");
        total.TextAlignment = TextAlignment.Right;
        grid.Children.Add(total);

        return grid;
    }

    /// <summary>
    /// The column index only places the cell; the caller's grid must define that column.
    /// </summary>
    private static TextBlock CreateMetaCell(int column, string bindingPath)
    {
        var textBlock = new TextBlock();
        Grid.SetColumn(textBlock, column);
        textBlock.Classes.Add("Meta");
        textBlock.Bind(TextBlock.TextProperty, new Binding(bindingPath));
        return textBlock;
    }
}
