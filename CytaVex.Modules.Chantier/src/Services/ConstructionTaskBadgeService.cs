/*
 * Supplies shell notifications for the current user's open construction tasks. Each call first
 * publishes the open count as a menu badge for the tasks view model. It then turns every open task
 * into one notification with a localized heading, the task title, and the end date as day/month,
 * or an empty string when there is no end date.
 */
using CytaVex.Chantier;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Modularity;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Services;

public class ConstructionTaskBadgeService : IShellNotificationProvider
{
    private readonly IConstructionAppService _construction;
    private readonly IModuleEventBus _eventBus;

    public ConstructionTaskBadgeService(IConstructionAppService construction, IModuleEventBus eventBus)
    {
        _construction = construction;
        _eventBus = eventBus;
    }

    public async Task<IReadOnlyList<ShellNotification>> GetNotificationsAsync()
    {
        var openCount = await _construction.GetOpenCountForCurrentUserAsync();
        // The badge is published before the task list is fetched, so it still updates if the
        // second query throws.
        _eventBus.Publish(new MenuBadgeChangedEvent(typeof(ConstructionTasksViewModel), openCount, GetType()));

        var loc = LanguageLocalizer.Instance;
        var tasks = await _construction.GetOpenForCurrentUserAsync();
        return tasks.Select(task => new ShellNotification(
                loc["ConstructionTaskAssigned"],
                task.Title,
                task.EndDate?.ToString("dd/MM", loc.Culture) ?? string.Empty))
            .ToList();
    }
}
