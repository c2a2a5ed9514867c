using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CytaVex.Modules.Listings.Views;

/// <summary>
/// The cell and item templates of the code-built bookings page, taken from the page's markup
/// files (UserControls without x:Class): BookingsPage.axaml holds the status and payment method
/// items and the number, property, client and status cells; BookingsPage.AmountCells.axaml the total and
/// settlement cells. Each template is taken out of its file's UserControl, so
/// <c>$parent[UserControl]</c> in the markup reaches the page.
/// </summary>
public partial class BookingsPage
{
    private static Control BuildStatusOptionItem(IServiceProvider services) => Template("BookingsPage.axaml", 0);

    private static Control BuildPaymentMethodItem(IServiceProvider services) => Template("BookingsPage.axaml", 1);

    private static Control BuildNumberCell(IServiceProvider services) => Template("BookingsPage.axaml", 3, 0);

    private static Control BuildPropertyCell(IServiceProvider services) => Template("BookingsPage.axaml", 3, 1);

    private static Control BuildClientCell(IServiceProvider services) => Template("BookingsPage.axaml", 3, 2);

    private static Control BuildStatusCell(IServiceProvider services) => Template("BookingsPage.axaml", 3, 3);

    private static Control BuildTotalCell(IServiceProvider services) => Template("BookingsPage.AmountCells.axaml", 0, 0, 0);

    private static Control BuildSettlementCell(IServiceProvider services) => Template("BookingsPage.AmountCells.axaml", 0, 0, 1);

    private static Control BuildActionsCell(IServiceProvider services) => BuildRowActions();

    /// <summary>The control at <paramref name="path"/> (child indexes, panel by panel) in a fresh load of the file.</summary>
    private static Control Template(string file, params int[] path)
    {
        var holder = (UserControl)AvaloniaXamlLoader.Load(new Uri($"avares://CytaVex.Modules.Listings/src/Views/{file}"));
        var control = (Control)holder.Content!;
        holder.Content = null;
        foreach (var index in path)
        {
            var panel = (Panel)control;
            control = panel.Children[index];
            panel.Children.RemoveAt(index);
        }
        return control;
    }
}
