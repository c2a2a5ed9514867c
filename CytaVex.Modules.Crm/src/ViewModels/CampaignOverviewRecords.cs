
/*
 * Immutable records hold a campaign id, an optional async action handler defaulting to null, and
 * label/value rows.
 */
namespace CytaVex.Apps.Module.Crm.ViewModels;

public sealed record CampaignOverviewContext(
    Guid CampaignId,
    Func<CampaignAction, Guid, Task>? ActionHandler = null);
public sealed record CampaignCriterionRow(string Label, string Value);
