namespace CytaVex.Modules.Documents.Models;

/// <summary>
/// Type de tri disponible pour les garanties.
/// </summary>
public enum WarrantySort
{
    /// <summary>Date d'expiration la plus proche d'abord (croissant).</summary>
    ExpiryAscending,

    /// <summary>Date d'expiration la plus lointaine d'abord (décroissant).</summary>
    ExpiryDescending,

    /// <summary>Nom du porteur de A à Z.</summary>
    CarrierAscending,

    /// <summary>Type de garantie de A à Z.</summary>
    KindAscending,

    /// <summary>Date de début la plus récente d'abord.</summary>
    StartDescending,
}
