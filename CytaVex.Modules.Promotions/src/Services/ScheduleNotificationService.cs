/*
 * Turns the apartment schedules returned for the current date and time into shell notifications.
 * Each call also publishes the schedule count as a menu badge on the first contributed page type
 * whose name starts with "Agenda", and skips the badge when no type matches.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Modularity;
using CytaVex.Projects.ScheduleAppartments;

namespace CytaVex.Modules.Promotions.Services;

public class ScheduleNotificationService : IShellNotificationProvider
{
    private readonly IScheduleApartmentAppService _schedules;
    private readonly IModuleEventBus _eventBus;
    private readonly ModuleCatalog _catalog;

    public ScheduleNotificationService(IScheduleApartmentAppService schedules, IModuleEventBus eventBus, ModuleCatalog catalog)
    {
        _schedules = schedules; _eventBus = eventBus; _catalog = catalog;
    }

    public async Task<IReadOnlyList<ShellNotification>> GetNotificationsAsync()
    {
        var schedules = await _schedules.GetScheduleApartmentsByDateAsync(System.DateTime.Now);

        // Push the count onto the Agenda sidebar item's badge. Located by
        // type name so Promotions stays independent of the Agenda module.
        var agendaType = _catalog.MenuContributions.Select(c => c.PageViewModelType)
            .FirstOrDefault(t => t.Name.StartsWith("Agenda", System.StringComparison.Ordinal));
        if (agendaType is not null)
            _eventBus.Publish(new MenuBadgeChangedEvent(agendaType, schedules.Count, GetType()));

        CurrencyConverter currency = new();
        // The title falls back from client name to apartment name to an empty string. The amount
        // uses PendingAmount, else the cashier amount, formatted by the currency converter in the
        // current culture, and stays null when both are missing.
        return schedules.Select(s => new ShellNotification(
            s.Client?.FullName ?? s.Apartment?.Name ?? string.Empty,
            ((s.PendingAmount ?? s.Cashier?.Amount) is { } a ? currency.Convert(a, typeof(string), null!, CultureInfo.CurrentCulture) : null)?.ToString(),
            LanguageLocalizer.Instance[s.PaymentStatus.ToString()])).ToList();
    }
}
