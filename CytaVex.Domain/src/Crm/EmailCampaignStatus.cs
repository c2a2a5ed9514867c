namespace CytaVex.Crm;

public enum EmailCampaignStatus
{
    Draft = 0,
    Sending = 1,
    Sent = 2,
    PartiallyFailed = 3,
    Paused = 4,
}
