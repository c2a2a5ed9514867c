using System;
using System.Threading.Tasks;
using CytaVex.Crm;

namespace CytaVex.Projects;

/// <summary>Pont lot → bon métier : selon le statut commercial visé, la bande-annonce ouvre ou
/// COUPE une option ; selon le statut encaissé, un lot ressorti quitte sa livraison EN ATTENTE.
/// Source unique : partagée par l'édition de lot et la validation de facture promoteur.</summary>
public interface IUnitSaleFlowService
{
    /// <summary>Avant rengagement : refuse un vendu par un simple exigé (option ACTIVE) ou un
    /// compromis qui n'a pas l'ACOMPTE À RECEVOIR (filet) ; sans effet sur le reste.</summary>
    Task EnsureSaleAllowedAsync(Guid projectId, Guid unitId, Status oldStatus, Status newStatus);

    /// <summary>Garde idempotente : même Vendu?→Vendu reposé n'ajoute RIEN. Nouveau vendu =
    /// clôt les options du bon + éteint l'exigé + montant réel ; vendu/réservé → Br. 417
    /// + solde instantané ; sinon (invendu, option de vente OFF) : fin d'option + retrait
    /// d'attente seul.</summary>
    Task OnUnitCommittedAsync(PropertyKind kind, Guid unitId, string unitName, Guid clientId, Status newStatus, decimal saleAmount);
}
