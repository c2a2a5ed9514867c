using cytaVex.apps.MVVM.Services.Data;
using cytaVex.Clients;
using cytaVex.Projects;
using cytaVex.Projects.Statistics;

namespace cytaVex.apps.MVVM.Services.Statistics;

public class StatisticsEvent(Guid? projectId, Guid? clientId) : EventArgs
{
    public Guid? ProjectId { get; } = projectId;
    public Guid? ClientId { get; } = clientId; 
}

/// <summary>
/// Singleton that recalculates project and client statistics on each StatisticsViewModel update,
/// then tells list screens to reload.
/// </summary>
public class StatisticsService
{
    private readonly IProjectAppService _projectAppService;
    private readonly IClientAppService _clientAppService;
    private readonly IProjectStatisticsAppService _projectStatisticsAppService;
    private readonly IClientStatsAppService _clientStatsAppService;
        

    /// <summary>
    /// Lazy runs the constructor, and with it the event subscription, once, on first access to
    /// Instance; updates raised before that are not handled.
    /// </summary>
    private static readonly Lazy<StatisticsService> _instance = new(() => new StatisticsService());
    public static StatisticsService Instance => _instance.Value;

    private StatisticsService()
    {
        _projectAppService = Abp.Dependency.IocManager.Instance.Resolve<IProjectAppService>();
        _clientAppService = Abp.Dependency.IocManager.Instance.Resolve<IClientAppService>();
        _projectStatisticsAppService = Abp.Dependency.IocManager.Instance.Resolve<IProjectStatisticsAppService>();
        _clientStatsAppService = Abp.Dependency.IocManager.Instance.Resolve<IClientStatsAppService>();
        StatisticsViewModel.Instance.StatisticsUpdateEvent += OnStatisticsUpdate;
    }

    /// <summary>
    /// Both ids may be set: the project is handled first, then the client. Each list notification
    /// fires only after its recalculation has been awaited, so listeners reload updated figures.
    /// </summary>
    private async void OnStatisticsUpdate(object? sender, StatisticsEvent e)
    {
        if (e.ProjectId is not null)
        {
            await _projectStatisticsAppService.UpdateProjectStatisticsAsync(e.ProjectId);
            ServiceNotifications.Instance.RaiseProjectsListUpdate();
        }

        if (e.ClientId is not null)
        {
            await _clientStatsAppService.CalculatePayment(e.ClientId, null);
            ServiceNotifications.Instance.RaiseClientsListUpdate();
        }
    }
}
