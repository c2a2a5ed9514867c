namespace CytaVex.Modularity;

/// <summary>
/// What the shell's chrome shows, summed from the latest report of each source.
///
/// Each source reports one number per page it badges, and the number is that
/// source's whole share — so a source replaces its own figure rather than
/// adding to it, and retracts with a zero. Adding instead of replacing would
/// count a source twice the moment it rescans, which is the ordinary case.
///
/// Kept apart from any UI framework and marshalling concern: the owner dispatches
/// onto its own thread before calling this, so no lock is required.
/// </summary>
public sealed class MenuBadgeTally
{
    /// <summary>Last reported share per source, per badged page.</summary>
    private readonly Dictionary<Type, Dictionary<Type, int>> _shares = [];

    /// <summary>
    /// Records `evt`'s share and returns what the UI should now display — the
    /// page's total, summed over its sources. A negative count counts as zero.
    /// </summary>
    public int Record(MenuBadgeChangedEvent evt)
    {
        if (!_shares.TryGetValue(evt.PageViewModelType, out var shares))
        {
            // A page's map is created on its first report and kept, even after every source
            // retracts to zero.
            _shares[evt.PageViewModelType] = shares = [];
        }

        // A report is assigned, not added: a rescan replaces the source's share. Example: A
        // reports 3 and then 5, and B reports 2. The total is 7, not 10.
        shares[evt.Source] = Math.Max(0, evt.Count);
        return shares.Values.Sum();
    }

    /// <summary>The total to display for a page, or 0 when nothing reported.</summary>
    public int TotalFor(Type pageViewModelType) =>
        _shares.TryGetValue(pageViewModelType, out var shares) ? shares.Values.Sum() : 0;
}
