using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Modularity;

namespace CytaVex.Apps.MVVM.Services.Statistics;

public class StatisticsEvent(Guid? projectId, Guid? clientId) : EventArgs
{
    public Guid? ProjectId { get; } = projectId;
    public Guid? ClientId { get; } = clientId; 
}

/// <summary>
/// Singleton that hands each StatisticsViewModel update to the modules as a
/// <see cref="StatisticsChangedEvent"/>; the projects and clients modules recalculate their
/// statistics from it.
/// </summary>
public class StatisticsService
{
    /// <summary>
    /// Lazy runs the constructor, and with it the event subscription, once, on first access to
    /// Instance; updates raised before that are not handled.
    /// </summary>
    private static readonly Lazy<StatisticsService> _instance = new(() => new StatisticsService());
    public static StatisticsService Instance => _instance.Value;

    private StatisticsService()
    {
        StatisticsViewModel.Instance.StatisticsUpdateEvent += OnStatisticsUpdate;
    }

    private void OnStatisticsUpdate(object? sender, StatisticsEvent e)
    {
        try
        {
            ApplicationServiceProvider.ResolveService<IModuleEventBus>()
                .Publish(new StatisticsChangedEvent(e.ProjectId, e.ClientId));
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Statistics update for project {ProjectId}, client {ClientId} not handed on",
                e.ProjectId, e.ClientId);
        }
    }
}
