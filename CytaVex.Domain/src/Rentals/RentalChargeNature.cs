namespace CytaVex.Rentals;

/// <summary>Eau, Électricité, Chauffage, Entretien, Nettoyage, Gardiennage,
/// Ascenseur, Assurance, Impôts et taxes, Autres.</summary>
public enum RentalChargeNature
{
    Water = 0,
    Electricity = 1,
    Heating = 2,
    Maintenance = 3,
    Cleaning = 4,
    Caretaker = 5,
    Lift = 6,
    Insurance = 7,
    Taxes = 8,
    /// <summary>
    /// Set to 99 apart from the run 0 to 8, so new natures can be added below it without
    /// renumbering.
    /// </summary>
    Other = 99,
}
