/*
 * Replaces the template of each data grid row inside this tab with one built in code, and adds
 * four value converters as tab resources. The constructor loads the markup first, then
 * InitializeResources adds the converters and a DataGridRow style whose template calls
 * BuildRowTemplate for every row. That template rebuilds the usual row structure of border, frozen
 * grid and named parts. It then lays a line from the RedBrush2 resource across the row, shown only
 * while the row's data item reports IsRemoved.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using cytaVex.apps.MVVM.Converters;
using cytaVex.apps.MVVM.Views.Commands;
using cytaVex.Application.DTO;
using cytaVex.Core.Util;
using cytaVex.Modules.Cashier.EditForms;
using cytaVex.Modules.Cashier.ViewModels;

namespace cytaVex.Modules.Cashier.Views.Tabs;

public partial class TransactionManagementTab : UserControl
{
    public TransactionManagementTab()
    {
        InitializeComponent();
        // Runs after InitializeComponent, so these indexer assignments replace any same-key
        // resources the markup already loaded.
        InitializeResources();
    }

    private void InitializeResources()
    {
        Resources["PermissionConverter"] = new PermissionConverter();
        Resources["DateTimeToStringConverter"] = new DateTimeToStringConverter();
        Resources["CurrencyConverter"] = new CurrencyConverter();
        Resources["EqualityConverter"] = new EqualityConverter();

        // The template lambda ignores the row argument and only passes the name scope, so each
        // matching row gets its own freshly built tree.
        Styles.Add(new Style(x => x.OfType<DataGridRow>())
        {
            Setters =
            {
                new Setter(TemplatedControl.TemplateProperty,
                    new FuncControlTemplate<DataGridRow>((row, scope) => BuildRowTemplate(scope)))
            }
        });
    }

    /// <summary>
    /// Returns an outer Grid with two layers: the row border and its content, then the removed-line
    /// overlay, which is added second so it draws on top across the full row width.
    /// </summary>
    private Control BuildRowTemplate(INameScope scope)
    {
        var grid = new Grid();

        // Row content as in the default data grid row template
        var rowBorder = new Border { Name = "RowBorder" };
        // Named parts are registered in the template scope so the row control can find them by
        // name.
        scope.Register("RowBorder", rowBorder);
        // Forwards the row's own background, border brush, thickness and corner radius to this
        // border.
        rowBorder.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
        rowBorder.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
        rowBorder.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
        rowBorder.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
        grid.Children.Add(rowBorder);

        // Columns are header (Auto) then cells (*); rows are cells (*), details (Auto) and bottom
        // grid line (Auto).
        var root = new DataGridFrozenGrid
        {
            Name = "PART_Root",
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            RowDefinitions = new RowDefinitions("*,Auto,Auto")
        };
        scope.Register("PART_Root", root);
        rowBorder.Child = root;

        var backgroundRectangle = new Rectangle { Name = "BackgroundRectangle" };
        scope.Register("BackgroundRectangle", backgroundRectangle);
        backgroundRectangle.Bind(Shape.FillProperty, new DynamicResourceExtension("DataGridRowBackgroundBrush"));
        // Covers the cells and details rows but not the grid line row.
        Grid.SetRowSpan(backgroundRectangle, 2);
        Grid.SetColumnSpan(backgroundRectangle, 2);
        root.Children.Add(backgroundRectangle);

        // Starts fully transparent; only its fill is set here.
        var invalidVisualElement = new Rectangle { Name = "InvalidVisualElement", Opacity = 0 };
        scope.Register("InvalidVisualElement", invalidVisualElement);
        Grid.SetColumnSpan(invalidVisualElement, 2);
        invalidVisualElement.Bind(Shape.FillProperty, new DynamicResourceExtension("DataGridRowInvalidBrush"));
        root.Children.Add(invalidVisualElement);

        var rowHeader = new DataGridRowHeader { Name = "PART_RowHeader" };
        scope.Register("PART_RowHeader", rowHeader);
        // Spans all three rows so the header stays beside cells, details and grid line.
        Grid.SetRowSpan(rowHeader, 3);
        DataGridFrozenGrid.SetIsFrozen(rowHeader, true);
        root.Children.Add(rowHeader);

        var cellsPresenter = new DataGridCellsPresenter { Name = "PART_CellsPresenter" };
        scope.Register("PART_CellsPresenter", cellsPresenter);
        Grid.SetColumn(cellsPresenter, 1);
        DataGridFrozenGrid.SetIsFrozen(cellsPresenter, true);
        root.Children.Add(cellsPresenter);

        var detailsPresenter = new DataGridDetailsPresenter { Name = "PART_DetailsPresenter" };
        scope.Register("PART_DetailsPresenter", detailsPresenter);
        Grid.SetRow(detailsPresenter, 1);
        Grid.SetColumn(detailsPresenter, 1);
        detailsPresenter.Bind(Panel.BackgroundProperty, new DynamicResourceExtension("DataGridDetailsPresenterBackgroundBrush"));
        root.Children.Add(detailsPresenter);

        // One unit high in the last row, under the cells column only.
        var bottomGridLine = new Rectangle
        {
            Name = "PART_BottomGridLine",
            Height = 1,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        scope.Register("PART_BottomGridLine", bottomGridLine);
        Grid.SetRow(bottomGridLine, 2);
        Grid.SetColumn(bottomGridLine, 1);
        root.Children.Add(bottomGridLine);

        // Strike-through line for removed transactions
        var removedLine = new Border
        {
            Height = 1,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center,
            Opacity = 0.5,
            Margin = new Thickness(10, 0, 10, 0)
        };
        // FindAncestor from inside the template reaches the templated row, so the path reads
        // IsRemoved from that row's data item.
        removedLine.Bind(Visual.IsVisibleProperty, new Binding("DataContext.IsRemoved")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(DataGridRow)
            }
        });
        // Looked up from this tab each time a row template is built; if the key is not found, or
        // the value is not an IBrush, Background stays unset.
        if (this.TryFindResource("RedBrush2", out var redBrush))
        {
            removedLine.Background = redBrush as IBrush;
        }
        grid.Children.Add(removedLine);

        return grid;
    }
}
