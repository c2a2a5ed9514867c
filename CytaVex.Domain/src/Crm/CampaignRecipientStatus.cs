namespace CytaVex.Crm;

public enum CampaignRecipientStatus
{
    Pending = 0,
    Sent = 1,
    Failed = 2,
    Skipped = 3,
    MissingEmail = 4,
}
