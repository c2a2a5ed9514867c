using CytaVex.Clients.Dtos;
using CytaVex.Formatting;
using CytaVex.Enums;

namespace CytaVex.Print.Documents;

/// <summary>
/// Le contrat de réservation, <b>une exécution</b> d'un modèle du
/// collecteur : sa source est la réserve matérialisée — l'acheteur, le bien réservé, le
/// prix — et le collecteur, le paiement échelonné. Pas de projection à écrire : la
/// réserve reste intacte tant que les signatures ne sont pas recueillies.
/// </summary>
public sealed class ReservationContract
{
    /// <summary>
    /// The four developer identity fields are required, so a contract cannot be built without the
    /// issuing party's name, address and registration numbers.
    /// </summary>
    public required string DeveloperName { get; init; }
    public required string DeveloperAddress { get; init; }
    public required string DeveloperRc { get; init; }
    public required string DeveloperNif { get; init; }

    /// <summary>
    /// Already-formatted text, not a date value; stays empty when unset, so the template must
    /// tolerate a blank date.
    /// </summary>
    public string DrawnUpOn { get; init; } = string.Empty;

    /// <summary>Achat indivis : les deux conjoints figurent, uniformisés, comme acheteurs.</summary>
    public bool IsJointPurchase { get; init; }

    /// <summary>
    /// Defaults to an empty list rather than null, so templates can iterate it even when no buyer
    /// was supplied.
    /// </summary>
    public IReadOnlyList<ContractSignatory> Buyers { get; init; } = Array.Empty<ContractSignatory>();

    public string UnitKindKey { get; init; } = string.Empty;
    public string? UnitName { get; init; }
    public string? Floor { get; init; }
    public string? Bloc { get; init; }
    public required string ProjectName { get; init; }
    public required string Area { get; init; }
    public required string PricePerSqm { get; init; }
    /// <summary>
    /// Price is formatted text, unlike Area and PricePerSqm it is optional and defaults to empty.
    /// </summary>
    public string Price { get; init; } = string.Empty;

    /// <summary>
    /// Empty by default, so a contract with no instalment schedule renders an empty table rather
    /// than failing.
    /// </summary>
    public IReadOnlyList<ContractInstalment> Instalments { get; init; } =
        Array.Empty<ContractInstalment>();

    /// <summary>Signataires en fin de contrat — les deux parties.</summary>
    public string Signatories { get; init; } = string.Empty;
}
