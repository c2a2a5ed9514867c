namespace CytaVex.Apps.Module.Crm.Services;

using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Agendas;
using CytaVex.Modularity;

/// <summary>
/// Fournit les RDV du jour (rendez-vous dont le début tombe aujourd'hui) à la cloche de l'en-tête,
/// triés par heure de début, et publie leur nombre sur l'entrée « Agenda » du menu principal via
/// <see cref="MenuBadgeChangedEvent"/>.
/// </summary>
public class AppointmentBadgeService : IShellNotificationProvider
{
    private readonly IAgendaAppService _agendas;
    private readonly IModuleEventBus _eventBus;
    private readonly ModuleCatalog _catalog;

    public AppointmentBadgeService(IAgendaAppService agendas, IModuleEventBus eventBus, ModuleCatalog catalog)
    {
        _agendas = agendas;
        _eventBus = eventBus;
        _catalog = catalog;
    }

    public async Task<IReadOnlyList<ShellNotification>> GetNotificationsAsync()
    {
        // Local calendar day: from midnight today to midnight tomorrow.
        var today = DateTime.Now.Date;
        var appointments = await _agendas.GetAgendasByDateRange(today, today.AddDays(1));

        // Repère, par son nom de VM, le type du menu « Agenda » tel qu'enregistré dans le catalogue.
        var ViewModelType = _catalog.MenuContributions.Select(c => c.PageViewModelType).FirstOrDefault(t => t.Name.StartsWith("Agenda", StringComparison.Ordinal));
        // With no matching menu entry, no badge is published, but the notifications are still
        // returned.
        if (ViewModelType != null)
        {
            _eventBus.Publish(new MenuBadgeChangedEvent(ViewModelType, appointments.Count, GetType()));
        }

        return appointments
            .OrderBy(a => a.BeginTime)
            .Select(a => new ShellNotification(
                Title:     a.Client != null ? a.Client.FullName : LanguageLocalizer.Instance[a.AgendaType.ToString()],
                Detail:    string.IsNullOrWhiteSpace(a.Description) ? LanguageLocalizer.Instance[a.AgendaType.ToString()] : a.Description,
                At:        a.BeginTime))
            .ToList();
    }
}
