using CytaVex.Carriers;

namespace CytaVex.Chantier;

/// <summary>
/// Journal de chantier : événements d'un chantier, rendu et impression.
/// </summary>
public interface ISiteJournalService
{
    /// <summary>Événements d'un chantier, éventuellement bornés par dates.</summary>
    Task<List<SiteJournalDto>> GetForSiteAsync(CarrierRef site,
        DateTime? from = null, DateTime? to = null);

    /// <summary>
    /// Returns null if the event is not found.
    /// </summary>
    Task<SiteJournalDto?> GetAsync(Guid id);

    /// <summary>Pré-remplit l'événement du jour donné pour un chantier.</summary>
    Task<SiteJournalDto> ComposeAsync(CarrierRef site, DateTime date);

    /// <summary>Crée ou modifie un événement.</summary>
    Task<SiteJournalDto> SaveAsync(SiteJournalDto input);

    /// <summary>
    /// Clôture l'événement.
    /// </summary>
    Task<SiteJournalDto> CloseAsync(Guid id);

    /// <summary>
    /// Deletes an event.
    /// </summary>
    Task DeleteAsync(Guid id);

    /// <summary>Rendu PDF de l'événement.</summary>
    Task<CytaVex.Print.Documents.DocumentResult> BuildAsync(Guid id);

    /// <summary>Impression de l'événement.</summary>
    Task PrintAsync(Guid id);
}
