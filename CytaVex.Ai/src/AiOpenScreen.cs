namespace CytaVex.Ai;

/// <summary>
/// What the user has on screen, right now.
///
/// The one signal through which a screen tells the assistant what it is
/// showing: each detail window announces its own identity when it comes up,
/// and forgets it when it goes. The assistant reads <see cref="Current"/> — it
/// is what the chat panel asks about when nothing else has been said.
///
/// Only one detail is open at a time, because an invoice editor and a budget
/// editor over the same data would neither adopt nor contradict each other —
/// they would just both describe a dossier neither of them shows.
/// </summary>
public sealed class AiOpenScreen
{
    readonly Lock _lock = new();
    string _kind = string.Empty;
    Guid _id;
    DateTime _announcedAt;

    /// <summary>
    /// An open detail is forgotten after this long without a repeat. A window
    /// that lost focus, or a view left up on a second screen, would otherwise
    /// go on steering the assistant minutes after it stopped being the subject
    /// — so the announcement expires, and a view still on screen simply
    /// re-announces itself.
    /// </summary>
    public static readonly TimeSpan Freshness = TimeSpan.FromMinutes(15);

    public static AiOpenScreen Instance { get; } = new();

    /// <summary>The fields of the detail, read from its own workflow when asked.</summary>
    public Func<string, Guid, CancellationToken, Task<IReadOnlyDictionary<string, string>>> Fields { get; set; }

    /// <summary>How freshness is read — injectable so a stale detail can be tested.</summary>
    public Func<DateTime> Clock { get; set; } = () => DateTime.Now;

    /// <summary>
    /// What is open, or <see langword="null"/> when nothing is — a list still
    /// at rest, or a detail whose announcement has gone stale.
    /// </summary>
    public (string kind, Guid id)? Current
    {
        get
        {
            using var _ = _lock.EnterScope();
            // A detail counts as open only with a kind, a non-empty id and an announcement no
            // older than Freshness; a view announced 16 minutes ago with no repeat reads as null.
            return _kind.Length == 0 || _id == Guid.Empty || Clock() - _announcedAt > Freshness ? null : (_kind, _id);
        }
    }

    /// <summary>A detail window is on screen. A repeat refreshes it.</summary>
    public void Announce(string kind, Guid id)
    {
        // Blank kinds and empty ids are ignored, so they cannot clear or replace the detail
        // currently open; only Forget clears it.
        if (string.IsNullOrWhiteSpace(kind) || id == Guid.Empty)
            return;
        using var _ = _lock.EnterScope();
        _kind = kind.Trim();
        _id = id;
        // The timestamp is written under the same lock as the kind and id, so Current never pairs
        // one detail's id with another's time.
        _announcedAt = Clock();
    }

    /// <summary>The detail has gone — the screen is back at rest.</summary>
    public void Forget()
    {
        using var _ = _lock.EnterScope();
        // The timestamp is left as it is; an empty kind and id are enough for Current to return
        // null.
        _kind = string.Empty;
        _id = Guid.Empty;
    }
}
