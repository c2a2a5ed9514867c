namespace CytaVex.Crm;

public enum ActivitySubjectType
{
    Apartment = 0,
    Unit = Apartment,
    Property = 1,
    Listing = 2,
    Vente = 3,
    Quote = 4,
}
