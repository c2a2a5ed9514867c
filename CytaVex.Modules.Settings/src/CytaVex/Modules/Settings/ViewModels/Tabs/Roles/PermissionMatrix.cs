/*
 * Turns the flat list of permission names into rows of up to five rights per resource.
 * PermissionMatrix strips each right suffix to find the resource keys, builds one PermissionRow
 * per key with the names that belong to it, and keeps a filtered Visible list for the view. Rows
 * hold the ticks as booleans; Load sets them from a granted set, and Granted reads them back as
 * names, keeping only rights the resource declares.
 */
using System.Collections.ObjectModel;
using CytaVex.Apps.MVVM.Helpers;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Roles;

/// <summary>
/// One resource of the permissions matrix ("Permissions.Clients.Clients"): the bare key grants
/// the whole resource (Manage), its ".View", ".Create", ".Update" and ".Delete" forms one right
/// each. A right the resource does not declare is hidden.
/// </summary>
public sealed class PermissionRow : ReactiveObject
{
    private readonly HashSet<string> _declared;

    public PermissionRow(string key, IEnumerable<string> declared)
    {
        Key = key;
        _declared = [.. declared];
        var parts = key.Split('.');
        // Example: "Permissions.Clients.Clients" gives ModuleName "Clients" and PermissionName
        // "Clients". A key without a dot uses itself for both, and parts after the third are not
        // used.
        ModuleName = parts.Length > 1 ? parts[1] : key;
        PermissionName = parts.Length > 2 ? parts[2] : ModuleName;
    }

    public string Key { get; }
    public string ModuleName { get; }
    public string PermissionName { get; }

    [Reactive] public bool CanManage { get; set; }
    [Reactive] public bool CanView { get; set; }
    [Reactive] public bool CanCreate { get; set; }
    [Reactive] public bool CanUpdate { get; set; }
    [Reactive] public bool CanDelete { get; set; }

    public bool IsCanManageVisible => _declared.Contains(Key);
    public bool IsCanViewVisible => _declared.Contains(Key + ".View");
    public bool IsCanCreateVisible => _declared.Contains(Key + ".Create");
    public bool IsCanUpdateVisible => _declared.Contains(Key + ".Update");
    public bool IsCanDeleteVisible => _declared.Contains(Key + ".Delete");

    /// <summary>
    /// Counts ticks whether or not the right is declared, unlike Granted.
    /// </summary>
    public int ActiveCount => new[] { CanManage, CanView, CanCreate, CanUpdate, CanDelete }.Count(on => on);

    public void Load(ISet<string> granted)
    {
        // Every flag is assigned, so a right missing from the set is cleared.
        CanManage = granted.Contains(Key);
        CanView = granted.Contains(Key + ".View");
        CanCreate = granted.Contains(Key + ".Create");
        CanUpdate = granted.Contains(Key + ".Update");
        CanDelete = granted.Contains(Key + ".Delete");
    }

    public void SetAll(bool on)
    {
        // Clearing turns every flag off; ticking turns on only the declared rights.
        CanManage = on && IsCanManageVisible;
        CanView = on && IsCanViewVisible;
        CanCreate = on && IsCanCreateVisible;
        CanUpdate = on && IsCanUpdateVisible;
        CanDelete = on && IsCanDeleteVisible;
    }

    /// <summary>The granted names, only among those the resource declares.</summary>
    public IEnumerable<string> Granted()
    {
        if (CanManage && IsCanManageVisible) yield return Key;
        if (CanView && IsCanViewVisible) yield return Key + ".View";
        if (CanCreate && IsCanCreateVisible) yield return Key + ".Create";
        if (CanUpdate && IsCanUpdateVisible) yield return Key + ".Update";
        if (CanDelete && IsCanDeleteVisible) yield return Key + ".Delete";
    }
}

/// <summary>The permissions matrix of the role editor, filtered by module and search text.</summary>
public sealed class PermissionMatrix : ReactiveObject
{
    private static readonly string[] Rights = [".View", ".Create", ".Update", ".Delete"];

    public PermissionMatrix(IEnumerable<string> permissionNames)
    {
        var names = permissionNames.Distinct().ToList();
        // Example: "Permissions.Clients.Clients.View" and "Permissions.Clients.Clients" both give
        // the key "Permissions.Clients.Clients", so they share one row, and keys sort by ordinal
        // comparison. A row also receives names nested deeper under its key, but the visibility
        // checks match only the five exact forms, so those extra names stay hidden.
        Rows = names
            .Select(name => Rights.FirstOrDefault(name.EndsWith) is { } right ? name[..^right.Length] : name)
            .Distinct()
            .OrderBy(key => key, StringComparer.Ordinal)
            .Select(key => new PermissionRow(key, names.Where(n => n == key || n.StartsWith(key + ".", StringComparison.Ordinal))))
            .ToList();
        // Modules keep the order of the sorted rows.
        Modules = [.. Rows.Select(row => row.ModuleName).Distinct()];
        // Called here so Visible is filled before the view first reads it.
        Apply();
    }

    public IReadOnlyList<PermissionRow> Rows { get; }
    public List<string> Modules { get; }
    [Reactive] public string? Search { get; set; }
    [Reactive] public string? SelectedModule { get; set; }
    [Reactive] public ObservableCollection<PermissionRow> Visible { get; private set; } = [];
    public bool HasRows => Visible.Count > 0;

    public void Load(IEnumerable<string> granted)
    {
        var set = new HashSet<string>(granted);
        foreach (var row in Rows) row.Load(set);
    }

    public List<string> Granted() => [.. Rows.SelectMany(row => row.Granted())];

    /// <summary>Shows the rows of the chosen module whose names match the search.</summary>
    public void Apply()
    {
        // Setting Search or SelectedModule does not refilter by itself; a new collection is built
        // only when Apply runs. A null or empty module means all modules.
        Visible = new ObservableCollection<PermissionRow>(Rows.Where(row =>
            (string.IsNullOrEmpty(SelectedModule) || row.ModuleName == SelectedModule) &&
            (SearchText.Matches(row.Key, Search) || SearchText.Matches(row.PermissionName, Search))));
        // HasRows is computed from Visible, so its change is raised by hand.
        this.RaisePropertyChanged(nameof(HasRows));
    }
}
