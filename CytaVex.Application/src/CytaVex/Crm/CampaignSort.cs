namespace CytaVex.Crm;

/// <summary>How the campaign list is ordered; newest sent first by default.</summary>
public enum CampaignSort
{
    SentDescending = 0,
    SentAscending = 1,
    NameAscending = 2,
    NameDescending = 3,
    RecipientsDescending = 4,
}
