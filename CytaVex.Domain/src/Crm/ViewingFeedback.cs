namespace CytaVex.Crm;

public enum ViewingFeedback
{
    None = 0,
    Unknown = None,
    Positive = 1,
    Interested = Positive,
    Neutral = 2,
    Negative = 3,
}
