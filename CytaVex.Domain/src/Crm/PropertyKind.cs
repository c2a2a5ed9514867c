namespace CytaVex.Crm;

/// <summary>
/// Kind of property a deal, interaction or buyer points at.
/// </summary>
public enum PropertyKind
{
    Apartment = 0,
    Parking = 1,
    Premise = 2,
    Local = Premise,
    Listing = 3,
    Home = 4,
    Residential = 5,
    Villa = 6,
}
