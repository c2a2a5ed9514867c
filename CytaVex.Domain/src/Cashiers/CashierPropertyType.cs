namespace CytaVex.Cashiers;

public enum CashierPropertyType
{
    Undefined = 0,
    Apartment = 1,
    Parking = 2,
    Premise = 3,
    Listing = 4,
    Project = 5,
    Residential = 6,
    ShortTerm = 7,

    // Other names the callers give the same values.
    Appartment = Apartment,
    Parkaing = Parking,
    Premises = Premise,
    Local = Premise,
}
