/*
 * Builds the supplier overview tab in code and supplies static factories for its repeated parts:
 * evaluation rows, client buttons, category chips and bank account items. Each factory returns a
 * new control whose content comes from bindings against the data context of the item it displays.
 * The host panels are created separately from the item controls.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;
using CytaVex.Apps.Module.Suppliers.ViewModels.Overview;

namespace CytaVex.Apps.Module.Suppliers.Views.Overview;

/// <summary>
/// Interaction logic for SupplierOverviewTab.axaml
/// </summary>
public partial class SupplierOverviewTab : ReactiveUserControl<SupplierOverviewTabViewModel>
{
    public SupplierOverviewTab()
    {
        // The tab is built in code (SupplierOverviewTab.Layout) before activation hooks are registered.
        InitializeLayout();
        this.WhenActivated(disposables =>
        {
        });
    }

    /// <summary>One evaluation: date, order, scores, then the comment.</summary>
    private static Control CreateEvaluationItem()
    {
        // Columns 1, 3 and 5 are fixed 12-pixel gaps. The text cells sit in columns 0, 2, 4 and 6,
        // so the comment fills the star column and wraps, while the date, order and scores size to
        // their content.
        var row = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,12,Auto,12,*,12,Auto") };
        (string Path, int Column)[] cells = [("DateText", 0), ("OrderText", 2), ("CommentText", 4), ("ScoresText", 6)];
        foreach (var (path, column) in cells)
        {
            // The indexer form binds TextProperty to the given path on each evaluation item.
            var text = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap, [!TextBlock.TextProperty] = new Binding(path) };
            // The "Meta" class lets styles target all four cells together.
            text.Classes.Add("Meta");
            Grid.SetColumn(text, column);
            row.Children.Add(text);
        }
        return row;
    }

    /// <summary>
    /// Clients and categories flow left to right and wrap onto new lines, while bank accounts stack
    /// vertically.
    /// </summary>
    private static Panel CreateClientsPanel() => new WrapPanel { Orientation = Orientation.Horizontal };
    private static Panel CreateCategoriesPanel() => new WrapPanel { Orientation = Orientation.Horizontal };
    private static Panel CreateBankAccountsPanel() => new StackPanel();

    /// <summary>A linked client; clicking it opens the client's record.</summary>
    private static Control CreateClientItem() => new Button
    {
        Margin = new Thickness(0, 0, 4, 4),
        [!ContentControl.ContentProperty] = new Binding("Dto.FullName"),
        [!Button.CommandProperty] = new Binding("DataContext.OpenClientCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
        },
        [!Button.CommandParameterProperty] = new Binding(),
    };

    private static Control CreateCategoryItem()
    {
        // The chip's text binds to the category's Name, and the "Chip" class supplies its styling.
        var chip = new Border { Margin = new Thickness(0, 0, 4, 4), Child = new TextBlock { [!TextBlock.TextProperty] = new Binding("Name") } };
        chip.Classes.Add("Chip");
        return chip;
    }

    /// <summary>
    /// Passes null to BuildBankDetailsTemplate, using the null-forgiving operator.
    /// </summary>
    private static Control CreateBankAccountItem() => BuildBankDetailsTemplate(null!);
}
