/*
 * Records each reserved or sold property as a deal stage for its client by listening to property
 * deal events on the module event bus. The constructor subscribes the handler, and Dispose removes
 * the subscription. The handler drops events that have no client or whose status maps to no stage.
 * For the rest it works out the property kind and writes the deal on a background task through a
 * per-call deal service.
 */
namespace CytaVex.Apps.Module.Crm.Services;

using System;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Crm;
using CytaVex.Modularity;

/// <summary>
/// Journalise, comme une étape d'affaire, chaque réservation ou vente d'un bien, d'un parking
/// ou d'un local attribuée à un client.
/// </summary>
public sealed class DealRecorderService : IDisposable
{
    /// <summary>
    /// Holds the subscription handles so that Dispose can release them; after that the handler gets
    /// no more events.
    /// </summary>
    private readonly List<IDisposable> _subscriptions = new();

    public DealRecorderService(IModuleEventBus eventBus)
    {
        _subscriptions.Add(eventBus.Subscribe<PropertyDealChangedEvent>(OnPropertyChanged));
    }

    public void Dispose()
    {
        foreach (var subscription in _subscriptions)
        {
            subscription.Dispose();
        }
        _subscriptions.Clear();
    }

    private static void OnPropertyChanged(PropertyDealChangedEvent e)
    {
        if (e.ClientId == null)
        {
            return;
        }
        // Only the exact, case-sensitive statuses "Booked" and "Solded" map to a stage. Any other
        // status gives null, and the event is ignored.
        var target = e.Status switch
        {
            "Booked" => DealStage.Reserved,
            "Solded" => DealStage.Sold,
            _ => (DealStage?)null,
        };
        if (target == null)
        {
            return;
        }
        var clientId = e.ClientId.Value;
        // The type is compared in lower case, so "Parking" matches as well. Any other value, such
        // as "Villa", is recorded as Home.
        var kind = e.PropertyType.ToLowerInvariant() switch
        {
            "premise" => PropertyKind.Premise,
            "parking" => PropertyKind.Parking,
            _ => PropertyKind.Home,
        };
        // The handler does not await this task, so the publisher is not blocked. Because nothing
        // observes the task, its failures are caught and logged inside it.
        _ = Task.Run(async () =>
        {
            try
            {
                await ApplicationServiceProvider.CreatePerCallService<IDealAppService>().EnsureForPropertyAsync(
                    clientId, kind, e.PropertyId, e.PropertyName, target.Value);
            }
            catch (Exception ex)
            {
                AppLog.Error(ex, "Could not record the deal for {Property}", e.PropertyName);
            }
        });
    }
}
