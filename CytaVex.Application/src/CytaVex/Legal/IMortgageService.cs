using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Legal;

/// <summary>Hypothèque bancaire tenue par projet, grevant les LOTS par référence (souple côté base).
/// Le métier porte les règles : l'UI ne fait qu'appeler.</summary>
public interface IMortgageService
{
    /// <summary>
    /// With no project every mortgage is listed, and activeOnly drops those already released.
    /// </summary>
    Task<List<MortgageDto>> GetMortgagesAsync(Guid? projectId = null, bool activeOnly = false);

    /// <summary>Upsert avec la même discipline sur les UNITÉS d'un projet : au moins un lot cible
    /// (chacun client de CE projet), et tout acte doit RÉELLEMENT contenir TOUS les lots cibles.</summary>
    Task<MortgageDto> SaveMortgageAsync(SaveMortgageDto input);

    /// <summary>Radiation DURABLE = acte réel (date + pièce au domaine Legal).</summary>
    Task<MortgageDto> ReleaseAsync(Guid id, DateTime date, Guid attachmentId, MortgageReleaseReason reason);

    /// <summary>Verrou de LIVRAISON (à brancher au bouton de livraison du chantier) : le bat
    /// tant qu'une hypothèque ACTIVE GREVE CE LOT — ciblée sur lui OU posée sur l'ensemble du
    /// projet — et que la banque n'a PAS acté la mainlevée (statut Released).</summary>
    Task<bool> IsEncumberedForDeliveryAsync(Guid apartmentId);

    /// <summary>Lots d'un projet pour le sélecteur de l'écran (client du projet obligatoire).</summary>
    Task<List<MortgageUnitDto>> GetUnitsAsync(Guid projectId);

    /// <summary>Dossiers de crédit liés au projet signataire de l'acheteur (zéro donnée dupliquée).</summary>
    Task<List<MortgageCreditOptionDto>> GetBuyerCreditFilesAsync(Guid apartmentId);
}
