namespace CytaVex.Crm;

public enum PartyType
{
    Client = 0,
    Supplier = 1,
    Person = 2,
}
