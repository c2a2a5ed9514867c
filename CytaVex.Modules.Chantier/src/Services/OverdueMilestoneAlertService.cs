/*
 * Builds one shell notification per overdue milestone reported by the construction service, each
 * linked to the construction sites view. Carrier names are fetched from the registry in a single
 * batch, and the milestone's phase name is used when a milestone has no carrier or the registry
 * returns no name for it.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Carriers;
using CytaVex.Chantier;
using CytaVex.Modularity;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Services;

public class OverdueMilestoneAlertService : IShellNotificationProvider
{
    private readonly IConstructionAppService _construction;
    private readonly ICarrierRegistry _carriers;

    public OverdueMilestoneAlertService(IConstructionAppService construction, ICarrierRegistry carriers)
    {
        _construction = construction;
        _carriers = carriers;
    }

    public async Task<IReadOnlyList<ShellNotification>> GetNotificationsAsync()
    {
        var overdue = await _construction.GetOverdueMilestonesAsync();
        // Returns early so the carrier name lookup is skipped when nothing is overdue.
        if (overdue.Count == 0) return Array.Empty<ShellNotification>();

        var localizer = LanguageLocalizer.Instance;
        // Only distinct, non-null carriers are looked up, in one call for all milestones.
        var names = await _carriers.NamesAsync(
            overdue.Where(m => m.Carrier != null).Select(m => m.Carrier!.Value).Distinct().ToList());

        // Days late are whole days, because both sides are midnight dates: a milestone planned
        // three days before today gives 3. That count goes to Plural.Sentence with the one-day and
        // many-days keys.
        return overdue.Select(milestone => new ShellNotification(
            milestone.Name,
            milestone.Carrier is { } carrier
                ? names.GetValueOrDefault(carrier, milestone.PhaseName)
                : milestone.PhaseName,
            Plural.Sentence((int)(DateTime.Today - milestone.PlannedDate.Date).TotalDays,
                "MilestoneLateOneDay", "MilestoneLateManyDays"),
            typeof(ConstructionSitesViewModel),
            At: milestone.PlannedDate)).ToList();
    }
}
