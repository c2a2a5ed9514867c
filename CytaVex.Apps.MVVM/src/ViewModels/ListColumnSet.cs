using System.Collections.ObjectModel;
using CytaVex.Lists;
using ReactiveUI;

namespace CytaVex.Apps.MVVM.ViewModels;

/// <summary>
/// The columns of one list: which are shown, and which one the list is sorted by. The views show
/// and hide the grid's columns from <see cref="Options"/> and call <see cref="SortBy"/> when a
/// header is clicked; the list reloads on <see cref="SortChanged"/>.
/// </summary>
public class ListColumnSet : ReactiveObject
{
    private ListSort _sort;

    public ListColumnSet(string key, params ColumnOption[] columns)
        : this(key, null, false, columns)
    {
    }

    /// <param name="key">Name of the list.</param>
    /// <param name="defaultSortKey">Column the list is sorted by until the user picks one; null
    /// leaves the order to the list's data.</param>
    /// <param name="defaultSortDescending">Direction of that default sort.</param>
    public ListColumnSet(string key, string defaultSortKey, bool defaultSortDescending, params ColumnOption[] columns)
    {
        Key = key;
        DefaultSort = defaultSortKey is null ? null : new ListSort(defaultSortKey, defaultSortDescending);
        Options = new ReadOnlyObservableCollection<ColumnOption>(new ObservableCollection<ColumnOption>(columns ?? []));
        foreach (var option in Options)
            option.WhenAnyValue(o => o.IsVisible).Subscribe(_ => VisibilityChanged?.Invoke(this, EventArgs.Empty));
    }

    public string Key { get; }

    public ReadOnlyObservableCollection<ColumnOption> Options { get; }

    public ListSort DefaultSort { get; }

    /// <summary>
    /// The sort the user picked, or null.
    /// </summary>
    public ListSort Sort => _sort;

    public ListSort EffectiveSort => _sort ?? DefaultSort;

    public event EventHandler SortChanged;

    public event EventHandler VisibilityChanged;

    /// <summary>
    /// A column not declared here, or declared without visibility, counts as shown.
    /// </summary>
    public bool IsVisible(string id) => Options.FirstOrDefault(o => o.Id == id)?.IsVisible ?? true;

    /// <summary>
    /// Sorts by <paramref name="id"/>: ascending first, then each further click on the same
    /// column flips the direction. Columns that can't be sorted are ignored.
    /// </summary>
    public void SortBy(string id)
    {
        var option = Options.FirstOrDefault(o => o.Id == id);
        if (option is { IsSortable: false }) return;

        var current = EffectiveSort;
        _sort = current?.Key == id ? new ListSort(id, !current.IsDescending) : new ListSort(id, false);
        this.RaisePropertyChanged(nameof(Sort));
        this.RaisePropertyChanged(nameof(EffectiveSort));
        SortChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Shows every column as declared.
    /// </summary>
    public void Reset()
    {
        foreach (var option in Options)
            option.IsVisible = option.DefaultVisible;
    }
}
