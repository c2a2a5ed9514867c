using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.MVVM.ViewModels;

/// <summary>
/// One column a list offers: its key (the value of <c>ListColumns.Key</c> on the grid column),
/// its label key, and whether it shows, must show, and can be sorted by.
/// </summary>
public class ColumnOption : ReactiveObject
{
    public ColumnOption(string id, string label)
        : this(id, label, true)
    {
    }

    public ColumnOption(string id, string label, bool visible, bool required = false, bool sortable = true)
    {
        Id = id;
        Label = label;
        IsRequired = required;
        IsSortable = sortable;
        DefaultVisible = visible || required;
        IsVisible = DefaultVisible;
    }

    /// <summary>
    /// The screens name the same three flags in several ways: shown (visible, selected, isVisible,
    /// defaultVisible, alwaysVisible), can't be hidden (required, locked, isEssential, pinned,
    /// alwaysVisible, or canHide: false) and sortable (sortable, canSort). isDefault, isMain and
    /// requiresExtend are taken and have no effect on the columns menu.
    /// </summary>
    public ColumnOption(string id, string label, bool? visible = null, bool? selected = null, bool? isVisible = null,
        bool? defaultVisible = null, bool? alwaysVisible = null, bool? required = null, bool? locked = null,
        bool? isEssential = null, bool? pinned = null, bool? canHide = null, bool? sortable = null,
        bool? canSort = null, bool? isDefault = null, bool? isMain = null, bool? requiresExtend = null)
        : this(id, label,
            visible ?? selected ?? isVisible ?? defaultVisible ?? alwaysVisible ?? true,
            (required ?? locked ?? isEssential ?? pinned ?? alwaysVisible ?? false) || canHide == false,
            sortable ?? canSort ?? true)
    {
    }

    public string Id { get; }

    /// <summary>
    /// Key of the label in the language tables.
    /// </summary>
    public string Label { get; }

    /// <summary>
    /// A required column can't be hidden.
    /// </summary>
    public bool IsRequired { get; }

    public bool IsSortable { get; }

    public bool DefaultVisible { get; }

    [Reactive] public bool IsVisible { get; set; }
}
