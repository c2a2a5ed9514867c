/*
 * Subscribes to StatisticsChangedEvent on the module event bus and ignores events without a client
 * id. For each client id it calls the keyed debouncer, built with a 500 ms delay, passing
 * RefreshAsync, which recalculates that client's payments through a per-call stats service. A
 * failed recalculation is logged and not rethrown. Disposing ends the subscription and then the
 * debouncer.
 */
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Clients;
using CytaVex.Modularity;

namespace CytaVex.Apps.Module.Clients.Services;

/// <summary>
/// Coalesces bursts of <see cref="StatisticsChangedEvent"/> per client and recalculates
/// that client's payment statistics after a short quiet period.
/// </summary>
public sealed class ClientStatisticsRefresher : IDisposable
{
    private readonly IDisposable _subscription;
    private readonly KeyedDebouncer<Guid> _debouncer
        = new(TimeSpan.FromMilliseconds(500));

    public ClientStatisticsRefresher(IModuleEventBus eventBus)
    {
        _subscription = eventBus.Subscribe<StatisticsChangedEvent>(e =>
        {
            if (e.ClientId is { } clientId)
                _debouncer.Trigger(clientId, RefreshAsync);
        });
    }

    private static async Task RefreshAsync(Guid clientId)
    {
        try
        {
            await ApplicationServiceProvider
                .CreatePerCallService<IClientStatsAppService>()
                .CalculatePayment(clientId);
        }
        catch (Exception ex)
        {
            AppLog.ForContext<ClientStatisticsRefresher>()
                .Error(ex, "Client statistics refresh failed for {ClientId}", clientId);
        }
    }

    public void Dispose()
    {
        // The subscription goes first, so no new event can trigger the debouncer after it has been
        // disposed.
        _subscription.Dispose();
        _debouncer.Dispose();
    }
}
