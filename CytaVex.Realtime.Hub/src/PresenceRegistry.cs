using System.Collections.Concurrent;
using System;
using System.Collections.Generic;
using System.Linq;
using CytaVex.Realtime;

namespace CytaVex.Realtime.Hub;

/// <summary>
/// Bewaart, PER BEDRIJF (= company-id, de groepscut), elke verbonden connectie en het huidige aanwezigheidsscherm. Live-only:
/// niets wordt gepersisteerd.
/// </summary>
public sealed class PresenceRegistry
{
    /// <summary>
    /// Keyed by connection id, not user id, so a user with three open windows holds three entries;
    /// the roster scans every entry and filters by the company each one carries.
    /// </summary>
    private readonly ConcurrentDictionary<string, Entry> _byConnection = new();

    /// <summary>
    /// Announcing again on the same connection replaces its entry and resets Screen to null until
    /// the next Viewing call.
    /// </summary>
    public void Announce(string connectionId, Guid companyId, long userId, string userName) =>
        _byConnection[connectionId] = new Entry(companyId, new PresenceEntry(connectionId, userId, userName, null));

    /// <summary>
    /// Only the screen changes; company, user id and name stay as announced.
    /// </summary>
    public void Viewing(string connectionId, string screen)
    {
        // A connection that has not announced is ignored, so a Viewing call before Announce leaves
        // no trace and never creates an entry.
        if (_byConnection.TryGetValue(connectionId, out var entry))
            _byConnection[connectionId] = entry with { Presence = entry.Presence with { Screen = screen } };
    }

    /// <summary>
    /// Verwijdert de connectie; IDEMPOTENT — een onbekende connectie is geen fout. Geeft het bedrijf terug waarvan
    /// deze connectie lid was (<c>null</c> indien onbekend).
    /// </summary>
    public Guid? Remove(string connectionId) =>
        _byConnection.TryRemove(connectionId, out var entry) ? entry.CompanyId : null;

    /// <summary>Het bedrijf van een bekende connectie (<c>null</c> indien niet aangekondigd).</summary>
    public Guid? CompanyOf(string connectionId) =>
        _byConnection.TryGetValue(connectionId, out var entry) ? entry.CompanyId : null;

    /// <summary>
    /// De huidige lijst van connecties van een bedrijf (gebruiker + het scherm waar hij is).
    /// Elke connectie krijgt haar eigen vermelding; een gebruiker met meerdere vensters verschijnt daarom één keer
    /// per venster. Alfabetisch op gebruikersnaam, hoofdletterongevoelig.
    /// </summary>
    public IReadOnlyList<PresenceEntry> RosterOf(Guid companyId) =>
        _byConnection.Values.Where(e => e.CompanyId == companyId).Select(e => e.Presence)
            .OrderBy(p => p.UserName, StringComparer.CurrentCultureIgnoreCase).ToList();

    /// <summary>Wat wij hier bijhouden: het bedrijf (de groepscut) plus de zichtbare aanwezigheidsregel.</summary>
    private sealed record Entry(Guid CompanyId, PresenceEntry Presence);
}
