namespace CytaVex.Crm;

public enum InteractionOutcome
{
    None = 0,
    NoAnswer = 1,
    ContactMade = 2,
    Successful = ContactMade,
    Interested = 3,
    Signed = 4,
    Closed = 5,
    Lost = 6,
}
