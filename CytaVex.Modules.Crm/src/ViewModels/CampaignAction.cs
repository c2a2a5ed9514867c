namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>What a campaign's record page asks its list to do with the campaign.</summary>
public enum CampaignAction
{
    Send,
    Retry,
    Duplicate
}
