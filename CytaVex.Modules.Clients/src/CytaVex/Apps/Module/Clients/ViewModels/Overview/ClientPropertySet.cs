/*
 * Gathers a client's apartments, premises and parkings, both current and cancelled, into one flat
 * list of rows that callers can count by kind. EnsureLoadedAsync queries only until a load has
 * completed, while RefreshAsync always queries again and replaces Rows as a whole. A one-slot
 * semaphore serializes refreshes, so overlapping calls run their six queries in turn rather than
 * interleaved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using CytaVex.Apps.Module.Clients.ViewModels.Overview.Tabs;
using CytaVex.Crm;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Parkings;
using CytaVex.Projects.Premises;

namespace CytaVex.Apps.Module.Clients.ViewModels.Overview;

/// <summary>
///     Every property one client holds, gathered once and shared between the description's
///     cards.
/// </summary>
public sealed class ClientPropertySet
{
    private readonly IApartmentAppService _apartments;
    private readonly IPremiseAppService   _premises;
    private readonly IParkingAppService   _parkings;
    private readonly Guid                 _clientId;
    /// <summary>
    /// One slot, so only one RefreshAsync runs its queries at a time; a second caller waits for the
    /// first to finish and then queries again itself.
    /// </summary>
    private readonly SemaphoreSlim        _gate = new(1, 1);

    public ClientPropertySet(IApartmentAppService apartments,
                             IPremiseAppService premises,
                             IParkingAppService parkings,
                             Guid clientId)
    {
        _apartments = apartments;
        _premises   = premises;
        _parkings   = parkings;
        _clientId   = clientId;
    }

    /// <summary>
    /// Starts empty, so CountOf returns 0 before any load. A refresh assigns a new list rather than
    /// changing this one, so a caller still holding the old list sees it unchanged.
    /// </summary>
    public IReadOnlyList<ClientPropertyRow> Rows { get; private set; } = [];
    public bool IsLoaded { get; private set; }

    public int CountOf(PropertyKind kind)
    {
        // Scans every row on each call and looks only at Kind, so cancelled rows are counted
        // together with current ones of the same kind.
        return Rows.Count(row => row.Kind == kind);
    }

    /// <summary>Loads on the first call only — switching tabs back and forth costs nothing.</summary>
    public async Task EnsureLoadedAsync()
    {
        // Read without the gate, so two callers arriving before the first load finishes both reach
        // RefreshAsync and the second reloads after waiting. If a refresh throws, IsLoaded stays
        // false and the next call tries again.
        if (IsLoaded) return;
        await RefreshAsync();
    }

    public async Task RefreshAsync()
    {
        // Acquired before the try, so the Release in finally only runs after the slot was actually
        // taken.
        await _gate.WaitAsync();
        try
        {
            // The six queries run one after another: the three services share the screen's
            // database context, which takes one query at a time.
            var apartments          = await _apartments.GetClientApartmentsAsync(_clientId);
            var cancelledApartments = await _apartments.GetCancelledApartmentsByClientIdAsync(_clientId);
            var premises            = await _premises.GetPremisesByClient(_clientId);
            var cancelledPremises   = await _premises.GetCancelledPremisesByClientIdAsync(_clientId);
            var parkings            = await _parkings.GetParkingByClientIdAsync(_clientId);
            var cancelledParkings   = await _parkings.GetCancelledParkingsByClientIdAsync(_clientId);

            // Rows follow the query order: apartments, then premises, then parkings, with each
            // current group ahead of its cancelled group.
            var rows = new List<ClientPropertyRow>();
            // A null result from a service counts as no rows rather than failing the load.
            rows.AddRange((apartments ?? []).Select(dto => ClientPropertyRow.From(dto, false)));
            rows.AddRange((cancelledApartments ?? []).Select(dto => ClientPropertyRow.From(dto, isCancelled: true)));
            rows.AddRange((premises ?? []).Select(dto => ClientPropertyRow.From(dto, false)));
            rows.AddRange((cancelledPremises ?? []).Select(dto => ClientPropertyRow.From(dto, isCancelled: true)));
            rows.AddRange((parkings ?? []).Select(dto => ClientPropertyRow.From(dto, false)));
            rows.AddRange((cancelledParkings ?? []).Select(dto => ClientPropertyRow.From(dto, isCancelled: true)));

            // Reached only when all six queries succeed, so an exception leaves the previous Rows
            // and IsLoaded in place.
            Rows = rows;
            IsLoaded = true;
        }
        finally
        {
            _gate.Release();
        }
    }
}
