using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Rentals;

/// <summary>
/// Rent arrears and reminders.
/// </summary>
public interface IRentArrearsAppService
{
    /// <summary>Les retards de paiement, locataire par locataire.</summary>
    Task<List<TenantArrearsDto>> GetArrearsAsync(Guid? tenantId = null);

    /// <summary>
    /// Constate les retards et envoie la prochaine relance.
    /// </summary>
    Task<ArrearsRunDto> GenerateRemindersAsync(int graceDays = 7);

    /// <summary>Présente la lettre de mise en demeure d'un locataire.</summary>
    Task OpenDemandLetterAsync(Guid tenantId);
    /// <summary>
    /// Returns the letter's HTML without presenting it.
    /// </summary>
    Task<string> BuildDemandLetterAsync(Guid tenantId);

    /// <summary>Clôt les relances pour un loyer soldé.</summary>
    Task<int> CloseSettledRemindersAsync(Guid? tenantId = null);
}
