/*
 * Builds one receipt row in code as a five-column grid whose text comes from bindings to property
 * names on the row's data context. From left to right the row holds a fixed-width number, a date,
 * a stack with the receiver and optional notes, a stock chip, and a bold value. Margins and
 * spacing are looked up from named theme resources when the row is built.
 */
using System;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace CytaVex.Modules.Purchases.Views;

public partial class PurchaseOrderOverviewView : Avalonia.ReactiveUI.ReactiveUserControl<CytaVex.Modules.Purchases.ViewModels.PurchaseOrderOverviewViewModel>
{
    private partial class RowTemplates
    {
        public static object BuildReceiptRow(IServiceProvider serviceProvider)
        {
            // Resolves a named resource from the application resources, so margins and
            // spacing follow the active theme instead of fixed numbers.
            object Resource(string key) => Avalonia.Application.Current?.FindResource(key);

            var root = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto,Auto")
            };
            root.SetValue(Layoutable.MarginProperty, Resource("GapTightY"));

            var numberText = new TextBlock
            {
                Width = 40,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(numberText, 0);
            numberText.Classes.Add("Meta");
            // These bindings name no source, so they resolve against the inherited DataContext,
            // and each name must exist on the item type.
            numberText.Bind(TextBlock.TextProperty, new Binding("NumberText"));
            root.Children.Add(numberText);

            var dateText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(dateText, 1);
            dateText.Classes.Add("Meta");
            dateText.SetValue(Layoutable.MarginProperty, Resource("GapDefaultRight"));
            dateText.Bind(TextBlock.TextProperty, new Binding("DateText"));
            root.Children.Add(dateText);

            var details = new StackPanel();
            Grid.SetColumn(details, 2);
            details.SetValue(StackPanel.SpacingProperty, Resource("GapTight"));
            root.Children.Add(details);

            var receivedByText = new TextBlock();
            receivedByText.Classes.Add("Body");
            receivedByText.Bind(TextBlock.TextProperty, new Binding("ReceivedBy"));
            details.Children.Add(receivedByText);

            var notesText = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap
            };
            notesText.Classes.Add("Meta");
            // Notes are hidden unless HasNotes is true, so rows without notes show only the
            // receiver line.
            notesText.Bind(Avalonia.Visual.IsVisibleProperty, new Binding("HasNotes"));
            notesText.Bind(TextBlock.TextProperty, new Binding("Notes"));
            details.Children.Add(notesText);

            var stockChip = new Border();
            stockChip.Classes.Add("Chip");
            Grid.SetColumn(stockChip, 3);
            stockChip.SetValue(Layoutable.MarginProperty, Resource("GapDefaultRight"));
            // A hidden chip takes no space in layout, so its Auto column shrinks to zero and the
            // value moves next to the details.
            stockChip.Bind(Avalonia.Visual.IsVisibleProperty, new Binding("HasStockEntries"));
            root.Children.Add(stockChip);

            var stockText = new TextBlock();
            stockText.Classes.Add("Micro");
            stockText.Bind(TextBlock.TextProperty, new Binding("StockText"));
            stockChip.Child = stockText;

            var valueText = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(valueText, 4);
            valueText.Bind(TextBlock.TextProperty, new Binding("ValueText"));
            root.Children.Add(valueText);

            return root;
        }
    }
}
