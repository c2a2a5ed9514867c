using System;
using System.Threading.Tasks;

namespace CytaVex.Rentals;

/// <summary>
/// Ouvre la régularisation des charges depuis le rapport qui la motive.
/// </summary>
public interface IRentalChargeUiHost
{
    /// <summary>Ouvre la régularisation du lot pour l'année donnée.</summary>
    Task OpenRegularisationAsync(Guid listingId, int year);
}
