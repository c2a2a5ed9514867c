/*
 * Builds a bordered chip styled by the "Chip" class that shows the bound StateLabel text and hides
 * itself whenever that label is null or empty.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels;
using LiveChartsCore.SkiaSharpView;

namespace CytaVex.Modules.Accounting.Views;

public partial class LedgerPage : ReactiveUserControl<LedgerViewModel>
{
    private static Control BuildStateChip()
    {
        var chip = new Border();
        chip.Classes.Add("Chip");
        // Both bindings have no explicit source, so they resolve against the DataContext the chip
        // inherits once it is placed in the page.
        chip.Bind(Visual.IsVisibleProperty, new Binding("StateLabel")
        {
            Converter = StringConverters.IsNotNullOrEmpty
        });

        var label = new TextBlock();
        chip.Child = label;
        label.Bind(TextBlock.TextProperty, new Binding("StateLabel"));

        return chip;
    }
}
