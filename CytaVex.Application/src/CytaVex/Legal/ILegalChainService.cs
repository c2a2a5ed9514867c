namespace CytaVex.Legal;

/// <summary>
///     Chantier juridique de la vente : du compromis à la remise des clés, étape par
///     étape, avec la date réelle et les pièces. La chaîne suit un lot vendu et son
///     client ; l'étape en attente expose ses jours d'attente et son seuil d'alerte.
/// </summary>
public interface ILegalChainService
{
    /// <summary>
    ///     Carnet des notaires.
    /// </summary>
    Task<List<NotaryDto>> GetNotariesAsync(bool includeInactive = false);

    /// <summary>
    ///     Crée ou met à jour un notaire (id vide = création).
    /// </summary>
    Task<NotaryDto> SaveNotaryAsync(NotaryDto input);

    /// <summary>
    ///     Les chantiers : en cours et achevés par défaut, filtres cumulés. Les
    ///     critiques puis les retards en tête.
    /// </summary>
    Task<List<LegalChainDto>> GetChainsAsync(LegalChainFilterDto filter);

    /// <summary>
    ///     Le chantier d'un logement, du compromis aux clés.
    /// </summary>
    Task<LegalChainDto> GetChainAsync(Guid id);

    /// <summary>
    ///     Attribue ou change le notaire du chantier (null = retirer).
    /// </summary>
    Task<LegalChainDto> SetNotaryAsync(Guid chainId, Guid? notaryId);

    /// <summary>
    ///     Change la nature du chantier. Le parcours s'adapte en un geste, sans
    ///     ressaisie : une double réservation devient une vente, ou l'inverse,
    ///     tant qu'aucune étape n'a été faite — une fois le premier jalon atteint,
    ///     le parcours est vécu et ne bouge plus.
    /// </summary>
    Task<LegalChainDto> SetKindAsync(Guid chainId, LegalChainKind kind);

    /// <summary>
    ///     Fait avancer l'étape : date réelle, pièce obligatoire à l'étape d'acte,
    ///     réception validée et lot non grevé pour la livraison. Le dernier jalon
    ///     atteint clôt le chantier. L'étape atteinte est journalisée dans le fil
    ///     d'activité du lot.
    /// </summary>
    Task<LegalChainDto> AdvanceAsync(Guid stepId, DateTime date, Guid? attachmentId = null);

    /// <summary>
    ///     Annule une étape déjà faite (correction de saisie) — seulement la dernière
    ///     étape du chantier, pour ne jamais briser l'ordre des jalons.
    /// </summary>
    Task<LegalChainDto> RevertAsync(Guid stepId);

    /// <summary>
    ///     Ajuste le seuil d'alerte d'une étape (au moins un jour) — le délai
    ///     applicable dépend du projet, pas d'une valeur fixée une fois pour toutes.
    /// </summary>
    Task<LegalChainDto> SetWarnDaysAsync(Guid stepId, int warnDays);

    /// <summary>
    ///     Clôture le chantier sans jalon final — résiliation, désistement. Ne touche
    ///     pas l'état du logement. Motif obligatoire.
    /// </summary>
    Task<LegalChainDto> CloseWithoutOutcomeAsync(Guid chainId, string reason);
}
