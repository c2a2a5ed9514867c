using CytaVex.Carriers;

namespace CytaVex.Chantier;

/// <summary>
/// Procès-verbaux de réception de travaux : brouillons, politique de signature, signature et décisions d'approbation.
/// </summary>
public interface IReceptionAppService
{
    /// <summary>Réceptions du porteur donné.</summary>
    Task<List<ReceptionDto>> GetAsync(CarrierRef carrier);

    /// <summary>Politique de signature courante.</summary>
    Task<ReceptionPolicyDto> GetPolicyAsync();

    /// <summary>Enregistre la politique de signature.</summary>
    Task<ReceptionPolicyDto> SavePolicyAsync(ReceptionPolicyDto input);

    /// <param name="input">Le brouillon à enregistrer.</param>
    Task<ReceptionDto> SaveDraftAsync(SaveReceptionDto input);

    /// <summary>
    /// Signe la réception selon la politique de signature.
    /// </summary>
    Task<ReceptionDto> SignAsync(Guid id, ReceptionPolicyDto? policy = null);

    /// <summary>
    /// Applique la décision de l'approbateur sur la signature d'une réception.
    /// </summary>
    Task<ReceptionDto> ApplySignDecisionAsync(Guid id, bool approved, string? reason = null, ReceptionPolicyDto? policy = null);

    /// <summary>
    /// Rectifie une réception.
    /// </summary>
    Task<ReceptionDto> RectifyAsync(Guid id);

    /// <summary>
    /// Supprime un brouillon de réception.
    /// </summary>
    Task DeleteDraftAsync(Guid id);
}
