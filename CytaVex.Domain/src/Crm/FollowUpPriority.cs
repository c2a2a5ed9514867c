namespace CytaVex.Crm;

public enum FollowUpPriority
{
    Normal = 0,
    High = 1,
    Haute = High,
    Hot = 2,
}
