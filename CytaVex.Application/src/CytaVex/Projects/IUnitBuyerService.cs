using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Crm;

namespace CytaVex.Projects;

/// <summary>Co-acquisitions : N acheteurs sur un même lot, la GEÏNE SOLIDAIRE sur chaque chèque,
/// la convention de répartition vue d'un seul tenant. LectureClaire DONNÉE du domaine, indépendante
/// des relevés par opération. Source unique : l'UI et les contrats passent par ici.</summary>
public interface IUnitBuyerService
{
    /// <summary>
    /// Co-buyers of a unit, identified by its kind and id.
    /// </summary>
    Task<List<UnitBuyerDto>> GetAsync(PropertyKind kind, Guid unitId);
    /// <summary>
    /// Replaces the whole set of co-buyers of the unit and returns the new list.
    /// </summary>
    Task<List<UnitBuyerDto>> SetAsync(SetUnitBuyersDto input);
    /// <summary>
    /// Removes every co-buyer from the unit.
    /// </summary>
    Task ClearAsync(PropertyKind kind, Guid unitId);

    /// <summary>Part due de chacun + total de l'opération (par opération de vente du lot) — donnée
    /// de PILOTAGE affichée à côté des accès, la vue détaillée par échéance restant au sousConsignataire.</summary>
    Task<List<UnitBuyerBalanceDto>> GetBalancesAsync(PropertyKind kind, Guid unitId);

    /// <summary>Les opérations d'achat où ce client est <b>co-acheteur</b> (le projet vient du
    /// bout de chaîne du lot). Vide pour un acheteur solo ou un simple propriétaire.</summary>
    Task<List<CoOwnedUnitDto>> GetForClientAsync(Guid clientId);
}
