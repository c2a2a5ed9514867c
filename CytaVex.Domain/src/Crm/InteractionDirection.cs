namespace CytaVex.Crm;

public enum InteractionDirection
{
    Unknown = 0,
    Inbound = 1,
    Outbound = 2,
    System = 3,
}
