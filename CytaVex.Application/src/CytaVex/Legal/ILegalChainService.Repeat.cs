using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Legal;

/// <summary>Parcours juridiques enchaînés : avance, réversion, notaires externes, porte de vente.
/// Le métier est la source de vérité : l'UI l'appelle, aucune règle décidée côté écran.</summary>
public interface ILegalChainService
{
    // Notaires externes (la hiérarchie cabinet s'appuie dessus via LawyerTypeId = Notary).
    Task<List<NotaryDto>> GetNotariesAsync(bool includeInactive = false);
    /// <summary>
    /// The same method both creates and updates a notary, and inactive notaries are left out of
    /// GetNotariesAsync unless includeInactive is true.
    /// </summary>
    Task<NotaryDto> SaveNotaryAsync(NotaryDto input);

    /// <summary>Parcours composés, plus récents d'abord.</summary>
    Task<List<LegalChainDto>> GetChainsAsync(LegalChainFilterDto filter = null);
    /// <summary>
    /// Returns the single chain with its steps, the same shape GetChainsAsync returns for each
    /// entry.
    /// </summary>
    Task<LegalChainDto> GetChainAsync(Guid id);

    /// <summary>Assigne l'ÉTUDE (maître d'oeuvre) du parcours — pour qu'un dossier sans projet
    /// GPIC soit visible quand même dans l'onglet projet.</summary>
    Task<LegalChainDto> SetNotaryAsync(Guid chainId, Guid? notaryId);

    /// <summary>Change le TYPE du parcours (VEFA, revente civile, revente commerciale) et régénère
    /// les étapes SANS date : avant tout encaissement uniquement. Ne ferme jamais un parcours.</summary>
    Task<LegalChainDto> SetKindAsync(Guid chainId, LegalChainKind kind);

    /// <summary>Valide le jalon COURANT à la <paramref name="date"/> réelle (avis officiel,
    /// contexte) : la cascade date les jalons suivants, sans prendre ceux désormais dépassés. Le
    /// délai destinataire part de la date de MISE EN FORME. Le jour d'apposition la pièce est posée
    /// PRÉPARÉE ; confirmée par un envoi réel (hors avis : confirmés d'office), sinon rebouclage à
    /// échéance. Sur l'acte (<see cref="LegalStepKind.DeedSigned"/>) : ouvre le bail avant-vente.</summary>
    Task<LegalChainDto> AdvanceAsync(Guid stepId, DateTime date, Guid? attachmentId = null);

    /// <summary>Sur demande : annule la pièce officielle = revient sur la validation précédente
    /// (qui repasse <see cref="LegalStepStatus.Current"/>), rouverture du parcours si besoin.</summary>
    Task<LegalChainDto> RevertAsync(Guid stepId);

    /// <summary>Ajuste le délai d'alerte d'un jalon (nombre de jours).</summary>
    Task<LegalChainDto> SetWarnDaysAsync(Guid stepId, int warnDays);

    /// <summary>Clôture un parcours SANS issue bancaire (NPAI, dossier refusé, mail non délivrable) :
    /// départ possible au jalon courant, à condition qu'aucun apport n'ait été encaissé. Raison
    /// obligatoire, tracée.</summary>
    Task<LegalChainDto> CloseWithoutOutcomeAsync(Guid chainId, string reason);
}
