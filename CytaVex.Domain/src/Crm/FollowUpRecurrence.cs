namespace CytaVex.Crm;

public enum FollowUpRecurrence
{
    None = 0,
    Weekly = 1,
    Biweekly = 2,
    Fortnightly = Biweekly,
    Monthly = 3,
    Quarterly = 4,
    Yearly = 5,
}
