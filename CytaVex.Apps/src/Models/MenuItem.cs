/*
 * Holds the state of one sidebar menu entry (text, icon, target type, badge, shortcut,
 * category-header flags) as reactive properties that raise change notifications for bindings.
 * IsShownInSidebar is computed from three flags and raises nothing itself. WatchWhatIsShown
 * subscribes to those flags, re-announces it, and returns the same instance so it can be chained
 * after construction.
 */
using System;
using Avalonia.Media;
using CytaVex.Apps.MVVM.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Models;

public class MenuItem : ViewModelBase
{
    [Reactive]
    public System.Type Type { get; set; }

    [Reactive]
    public bool HasRedHoverBackground { get; set; }

    [Reactive]
    public string Text { get; set; }

    [Reactive]
    public Geometry Icon { get; set; }

    [Reactive]
    public bool IsSelected { get; set; }

    [Reactive]
    public int BadgeCount { get; set; }

    /// <summary>
    /// Optional keyboard shortcut label, e.g. "Ctrl+F" or "Ctrl+Shift+A".
    /// </summary>
    [Reactive]
    public string ShortcutHint { get; set; }

    [Reactive]
    public bool IsCategoryHeader { get; set; }

    public string Category { get; set; }

    /// <summary>
    /// Default true.
    /// </summary>
    [Reactive]
    public bool IsExpanded { get; set; }

    [Reactive]
    public bool IsVisibleInSidebar { get; set; }

    /// <summary>
    /// Items start expanded, visible and matching, so they show before any search runs.
    /// </summary>
    public MenuItem()
    {
        IsExpanded = true;
        IsVisibleInSidebar = true;
        IsSearchMatch = true;
        HasRedHoverBackground = false;
    }

    [Reactive]
    public bool IsSearchMatch { get; set; }

    [Reactive]
    public bool IsSearching { get; set; }

    /// <summary>
    /// Effective visibility that factors in both search filtering and
    /// whether a search is in progress.
    /// </summary>
    public bool IsShownInSidebar
    {
        // A search overrides sidebar hiding but not a non-match: hidden yet matching during a
        // search gives true, and any non-match gives false.
        get => IsSearchMatch && (IsSearching || IsVisibleInSidebar);
    }

    public MenuItem WatchWhatIsShown()
    {
        this
            .WhenAnyValue(x => x.IsSearchMatch, x => x.IsSearching, x => x.IsVisibleInSidebar)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(IsShownInSidebar));
            });

        return this;
    }
}
