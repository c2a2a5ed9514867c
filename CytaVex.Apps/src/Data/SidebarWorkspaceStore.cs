using System.Collections.ObjectModel;
using System.Text.Json;
using CytaVex.Apps.Models;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Authorization;
using CytaVex.Modularity;

namespace CytaVex.Apps.MVVM.Data;

/// <summary>
/// A sidebar entry: a record (<see cref="SearchTypeDefinitionBase.EntityType"/> and
/// <see cref="Id"/>) or, with <see cref="IsPage"/>, a menu page named by its view model's type.
/// </summary>
public class SidebarEntityItem : SearchTypeDefinitionBase
{
    public Guid Id { get; set; }

    public bool IsPage { get; set; }

    /// <summary>The page's view model type name, for a page entry.</summary>
    public string PageType { get; set; }

    public bool IsSame(SidebarEntityItem other) =>
        IsPage ? other.IsPage && other.PageType == PageType
            : !other.IsPage && other.EntityType == EntityType && other.Id == Id;
}

/// <summary>
/// The sidebar's favourites (pinned records and pages, in the user's order) and recents (the
/// records last opened, newest first), kept for this user beside the settings file.
/// </summary>
public class SidebarWorkspaceStore
{
    public const int MaxRecents = 10;
    private static readonly Dictionary<long, SidebarWorkspaceStore> Stores = new();

    /// <summary>The signed-in user's store: each user who signs in has a file of their own.</summary>
    public static SidebarWorkspaceStore Instance
    {
        get
        {
            var userId = AppSession.UserId ?? 0;
            lock (Stores)
            {
                if (!Stores.TryGetValue(userId, out var store))
                    Stores[userId] = store = new SidebarWorkspaceStore(Path.Combine(
                        Path.GetDirectoryName(AppSettingsManager.DefaultFilePath)!, $"sidebar-{userId}.json"));
                return store;
            }
        }
    }

    public SidebarWorkspaceStore(string filePath)
    {
        FilePath = filePath;
        try
        {
            if (File.Exists(filePath) && JsonSerializer.Deserialize<Saved>(File.ReadAllText(filePath)) is { } saved)
            {
                foreach (var item in saved.Favorites ?? []) Favorites.Add(item);
                foreach (var item in saved.Recents ?? []) Recents.Add(item);
            }
        }
        catch (Exception exception)
        {
            AppLog.Warning(exception, "Sidebar favourites could not be read from {Path}", filePath);
        }
    }

    public string FilePath { get; }

    public ObservableCollection<SidebarEntityItem> Favorites { get; } = new();

    public ObservableCollection<SidebarEntityItem> Recents { get; } = new();

    /// <summary>A record was opened: it moves to the top of the recents.</summary>
    public void Record(EntityRef entity, string displayName)
    {
        var item = new SidebarEntityItem { EntityType = entity.EntityType, Id = entity.Id, Name = displayName };
        if (Recents.FirstOrDefault(item.IsSame) is { } existing) Recents.Remove(existing);
        Recents.Insert(0, item);
        while (Recents.Count > MaxRecents) Recents.RemoveAt(Recents.Count - 1);
        // A pinned record follows its record's new name.
        if (Favorites.FirstOrDefault(item.IsSame) is { } favorite) favorite.Name = displayName;
        Save();
    }

    public void TogglePin(SidebarEntityItem item)
    {
        if (Favorites.FirstOrDefault(item.IsSame) is { } pinned) Favorites.Remove(pinned);
        else Favorites.Add(new SidebarEntityItem { EntityType = item.EntityType, Id = item.Id, Name = item.Name, IsPage = item.IsPage, PageType = item.PageType });
        Save();
    }

    public void TogglePagePin(string pageType, string name) =>
        TogglePin(new SidebarEntityItem { IsPage = true, PageType = pageType, Name = name });

    public void MoveFavorite(SidebarEntityItem item, int offset)
    {
        var index = Favorites.IndexOf(item);
        var target = index + offset;
        if (index < 0 || target < 0 || target >= Favorites.Count) return;
        Favorites.Move(index, target);
        Save();
    }

    public void RemoveRecent(SidebarEntityItem item)
    {
        if (Recents.Remove(item)) Save();
    }

    public void ClearRecents()
    {
        Recents.Clear();
        Save();
    }

    private void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(new Saved { Favorites = [.. Favorites], Recents = [.. Recents] }));
        }
        catch (Exception exception)
        {
            AppLog.Warning(exception, "Sidebar favourites could not be saved to {Path}", FilePath);
        }
    }

    private sealed class Saved
    {
        public List<SidebarEntityItem> Favorites { get; set; }
        public List<SidebarEntityItem> Recents { get; set; }
    }
}
