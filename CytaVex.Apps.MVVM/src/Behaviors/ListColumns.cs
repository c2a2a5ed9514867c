using Avalonia;
using Avalonia.Controls;
using CytaVex.Apps.MVVM.ViewModels;

namespace CytaVex.Apps.MVVM.Behaviors;

/// <summary>
/// Joins a DataGrid to its <see cref="ListColumnSet"/>: <c>ListColumns.Options</c> on the grid,
/// <c>ListColumns.Key</c> on each column; a column shows while its option is visible. Columns
/// without a key always show. A click on a keyed column's header sorts the list through
/// <see cref="ListColumnSet.SortBy"/> (the view model reloads) instead of sorting the loaded page.
/// </summary>
public static class ListColumns
{
    public static readonly AttachedProperty<ListColumnSet> OptionsProperty =
        AvaloniaProperty.RegisterAttached<DataGrid, ListColumnSet>("Options", typeof(ListColumns));

    public static readonly AttachedProperty<string> KeyProperty =
        AvaloniaProperty.RegisterAttached<DataGridColumn, string>("Key", typeof(ListColumns));

    static ListColumns()
    {
        OptionsProperty.Changed.AddClassHandler<DataGrid>((grid, change) =>
        {
            if (change.OldValue == null)
                grid.Sorting += OnSorting;
            Apply(grid);
        });
    }

    public static ListColumnSet GetOptions(DataGrid grid) => grid.GetValue(OptionsProperty);

    public static void SetOptions(DataGrid grid, ListColumnSet value) => grid.SetValue(OptionsProperty, value);

    public static string GetKey(DataGridColumn column) => column.GetValue(KeyProperty);

    public static void SetKey(DataGridColumn column, string value) => column.SetValue(KeyProperty, value);

    private static void Apply(DataGrid grid)
    {
        var set = GetOptions(grid);
        if (set == null)
            return;
        set.VisibilityChanged += (_, _) =>
        {
            if (ReferenceEquals(GetOptions(grid), set))
                Refresh(grid);
        };
        Refresh(grid);
    }

    private static void OnSorting(object sender, DataGridColumnEventArgs e)
    {
        var key = GetKey(e.Column);
        if (sender is DataGrid grid && GetOptions(grid) is { } set && !string.IsNullOrEmpty(key))
        {
            set.SortBy(key);
            e.Handled = true;
        }
    }

    private static void Refresh(DataGrid grid)
    {
        var set = GetOptions(grid);
        foreach (var column in grid.Columns)
        {
            var key = GetKey(column);
            if (!string.IsNullOrEmpty(key))
                column.IsVisible = set?.IsVisible(key) ?? true;
        }
    }
}
