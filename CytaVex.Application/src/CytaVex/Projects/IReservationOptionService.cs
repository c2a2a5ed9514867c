using System;
using System.Threading.Tasks;

namespace CytaVex.Projects;

public interface IReservationOptionService
{
    /// <summary>
    /// Global reservation policy, which sets the caps and burst limits OpenAsync enforces.
    /// </summary>
    Task<ReservationPolicyDto> GetPolicyAsync();
    Task<ReservationPolicyDto> SavePolicyAsync(ReservationPolicyDto input);

    /// <summary>Ouvre sur le client choisi, soumis au plafond/rafale de SON JOINT par typologie.</summary>
    Task<ReservationOptionDto> OpenAsync(string unitKind, Guid unitId, Guid clientId, decimal unitPrice);
    /// <summary>
    /// Returns the option currently held on the unit.
    /// </summary>
    Task<ReservationOptionDto> GetForUnitAsync(string unitKind, Guid unitId);
    Task<ReservationOptionDto> GetAsync(Guid id);
    /// <summary>
    /// Brings the option of the unit back up to date.
    /// </summary>
    Task RefreshAsync(string unitKind, Guid unitId);

    /// <summary>Consomme les options actives du BON JOINT (acompte déjà reçu ici &gt; filet).</summary>
    Task CloseForSaleAsync(string unitKind, Guid unitId);
    /// <summary>
    /// Closes the options of a unit whose buyer is moving to another lot.
    /// </summary>
    Task CloseForTransferAsync(string unitKind, Guid unitId);
    /// <summary>
    /// Expires the options that are due at the given time, or at the current time when none is
    /// given, and returns how many expired.
    /// </summary>
    Task<int> ExpireDueAsync(DateTime? now = null);
    /// <summary>
    /// Counts the options that expired within the last given number of days, seven by default.
    /// </summary>
    Task<int> CountRecentlyExpiredAsync(int days = 7);

    /// <summary>Résiliation anticipée par l'acheteur : soit directe (option levée), soit une
    /// DEMANDE ADRESSÉE à la direction quand un acompte est dû. La caution retenue est
    /// calculée ICI (serveur) — jamais saisie par l'UI.</summary>
    Task<ReservationCancelResultDto> CancelAsync(string unitKind, Guid unitId, bool withholdDeposit, string reason);

    /// <summary>Validation de la demande d'annulation par la direction (TeamLead+). Approuvée :
    /// lot libéré (disponible/à vendre), caution recrédités, motif journalisé.</summary>
    Task ApplyCancelDecisionAsync(Guid optionId, bool approved);
}
