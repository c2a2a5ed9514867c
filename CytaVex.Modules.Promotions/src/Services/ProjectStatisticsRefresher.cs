using System;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Modularity;
using CytaVex.Projects.Statistics;

namespace CytaVex.Modules.Promotions.Services;

/// <summary>
/// Keeps the Projects statistics in step with data changes. It listens on
/// the shared event bus for <see cref="StatisticsChangedEvent"/> and recomputes the
/// affected project's statistics, debounced per project so a burst of changes
/// collapses into one refresh. The statistics service is resolved per refresh.
/// </summary>
public sealed class ProjectStatisticsRefresher : IDisposable
{
    private readonly IDisposable _subscription;
    /// <summary>
    /// There is one 500 ms window per project id, so a burst for one project gives one refresh.
    /// Other projects are debounced separately.
    /// </summary>
    private readonly KeyedDebouncer<Guid> _debouncer = new(TimeSpan.FromMilliseconds(500));

    public ProjectStatisticsRefresher(IModuleEventBus eventBus)
    {
        _subscription = eventBus.Subscribe<StatisticsChangedEvent>(e =>
        {
            // Events without a ProjectId are ignored.
            if (e.ProjectId is { } projectId)
                _debouncer.Trigger(projectId, RefreshAsync);
        });
    }

    private static async Task RefreshAsync(Guid projectId)
    {
        try
        {
            // The service is resolved for each refresh, so no instance is kept between refreshes.
            var service = ApplicationServiceProvider.CreatePerCallService<IProjectStatisticsAppService>();
            await service.UpdateProjectStatisticsAsync(projectId);
        }
        catch (Exception ex)
        {
            // The failure is logged and not rethrown, so the exception does not leave
            // RefreshAsync.
            AppLog.ForContext<ProjectStatisticsRefresher>()
                .Error(ex, "Project statistics refresh failed for {ProjectId}", projectId);
        }
    }

    public void Dispose()
    {
        // Unsubscribe first so no new trigger reaches the debouncer while it is being disposed.
        _subscription.Dispose();
        _debouncer.Dispose();
    }
}
