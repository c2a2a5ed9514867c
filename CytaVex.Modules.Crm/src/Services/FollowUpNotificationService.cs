/*
 * Supplies the header bell with follow-ups that are due today or overdue, and publishes their
 * count as a badge on a menu entry. Each call fetches the follow-ups, republishes the badge count
 * and maps every follow-up to a notification. The badge is refreshed on each call and is not
 * cached.
 */
namespace CytaVex.Apps.Module.Crm.Services;

using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Crm;
using CytaVex.Modularity;

/// <summary>
/// Fournit les relances datées du jour (et en retard) à la cloche de l'en-tête, et notifie leur
/// compteur sur l'entrée « Clients » du menu via <see cref="MenuBadgeChangedEvent"/>.
/// </summary>
public class FollowUpNotificationService : IShellNotificationProvider
{
    private readonly IPartyInteractionAppService _interactions;
    private readonly IModuleEventBus _eventBus;
    private readonly ModuleCatalog _catalog;

    public FollowUpNotificationService(
        IPartyInteractionAppService interactions,
        IModuleEventBus eventBus,
        ModuleCatalog catalog)
    {
        _interactions = interactions;
        _eventBus = eventBus;
        _catalog = catalog;
    }

    public async Task<IReadOnlyList<ShellNotification>> GetNotificationsAsync()
    {
        var followUps = await _interactions.GetDueFollowUpsAsync();

        // Takes the first menu contribution whose view model type name starts with "ClientList",
        // using ordinal comparison. If none matches, no badge is published, but the notifications
        // are still returned.
        var viewModelType = _catalog.MenuContributions
            .Select(c => c.PageViewModelType)
            .FirstOrDefault(t => t.Name.StartsWith("ClientList", StringComparison.Ordinal));
        if (viewModelType != null)
        {
            _eventBus.Publish(new MenuBadgeChangedEvent(viewModelType, followUps.Count, GetType()));
        }

        // Keeps the order given by the service. A blank note falls back to the localized
        // "Supplier" or "Client" label. Status shows "Overdue" or "DueToday", and no time is set.
        return followUps
            .Select(f => new ShellNotification(
                Title:     f.PartyName,
                Detail:    string.IsNullOrWhiteSpace(f.Note)
                    ? LanguageLocalizer.Instance[f.PartyType == PartyType.Supplier ? "Supplier" : "Client"]
                    : f.Note!,
                Status:    LanguageLocalizer.Instance[f.IsOverdue ? "Overdue" : "DueToday"]))
            .ToList();
    }
}
