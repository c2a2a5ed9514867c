using CytaVex.Carriers;
using CytaVex.Domain;

namespace CytaVex.Chantier;

/// <summary>
/// Suivi d'un chantier : chantiers autonomes, phases, jalons, tâches, avancement et coûts.
/// </summary>
public interface IConstructionAppService
{
    /// <summary>Ouvre un chantier autonome.</summary>
    Task<ConstructionSiteDto> OpenSiteAsync(string name, string? notes = null);

    /// <summary>Les chantiers autonomes.</summary>
    Task<List<ConstructionSiteDto>> GetStandaloneSitesAsync();

    /// <summary>Relie un chantier autonome à un porteur.</summary>
    Task LinkSiteAsync(Guid siteId, CarrierRef target);
    /// <summary>
    /// Phases of a site, identified by its carrier.
    /// </summary>
    Task<List<ConstructionPhaseDto>> GetPhasesAsync(CarrierRef site);
    /// <summary>
    /// Creates or updates a phase; order sets its position on the site.
    /// </summary>
    Task<ConstructionPhaseDto> SavePhaseAsync(Guid id, CarrierRef site, string name, int order);
    /// <summary>
    /// Planned dates may be null; the order is saved with them.
    /// </summary>
    Task<ConstructionPhaseDto> SavePhasePlanningAsync(Guid phaseId, DateTime? plannedStart, DateTime? plannedEnd, int order);

    /// <summary>Enregistre la pondération des phases (clé = phase, valeur = poids).</summary>
    Task SetPhaseWeightsAsync(CarrierRef site, IReadOnlyDictionary<Guid, decimal> weights);
    /// <summary>
    /// Progress of one site.
    /// </summary>
    Task<ConstructionProgressDto> GetProgressAsync(CarrierRef site);
    /// <summary>
    /// Progress of every site.
    /// </summary>
    Task<List<ConstructionProgressDto>> GetAllProgressAsync();
    /// <summary>
    /// Milestones of a site.
    /// </summary>
    Task<List<ConstructionMilestoneDto>> GetMilestonesAsync(CarrierRef site);
    /// <summary>Jalons en retard, tous chantiers confondus.</summary>
    Task<List<ConstructionMilestoneDto>> GetOverdueMilestonesAsync();
    /// <summary>
    /// Creates or updates a milestone in the given phase.
    /// </summary>
    Task<ConstructionMilestoneDto> SaveMilestoneAsync(Guid id, Guid phaseId, string name, DateTime plannedDate);
    /// <summary>
    /// Marks the milestone reached on the given date.
    /// </summary>
    Task<ConstructionMilestoneDto> ReachMilestoneAsync(Guid id, DateTime reachedDate);
    /// <summary>
    /// Deletes a milestone.
    /// </summary>
    Task DeleteMilestoneAsync(Guid id);
    /// <summary>Annule l'atteinte d'un jalon.</summary>
    Task<ConstructionMilestoneDto> UndoMilestoneAsync(Guid id);
    /// <summary>
    /// Purchase orders of the project that can be linked to the milestone.
    /// </summary>
    Task<List<MilestoneOrderDto>> GetLinkableOrdersAsync(Guid projectId, Guid milestoneId);
    /// <summary>
    /// Links the order to the milestone when linked is true, unlinks it otherwise.
    /// </summary>
    Task SetOrderLinkAsync(Guid milestoneId, Guid purchaseOrderId, bool linked);
    /// <summary>
    /// Instalments attached to the milestone.
    /// </summary>
    Task<List<MilestoneInstalmentDto>> GetMilestoneInstalmentsAsync(Guid milestoneId);
    /// <summary>Rattache ou détache un échéancier d'un jalon (<paramref name="milestoneId"/>
    /// null = détacher).</summary>
    Task LinkInstalmentAsync(Guid scheduleId, Guid? milestoneId, int paymentTermDays = 15);
    /// <summary>
    /// Instalments of the project that can still be attached to the milestone.
    /// </summary>
    Task<List<MilestoneInstalmentDto>> GetLinkableInstalmentsAsync(Guid projectId, Guid milestoneId);
    /// <summary>Saisit le pourcentage réalisé d'une phase, avec un motif de correction éventuel.</summary>
    Task<PhaseProgressResultDto> SetPhaseProgressAsync(Guid phaseId, decimal percent, string? correctionReason = null);

  	/// <summary>Crée ou modifie une tâche du chantier.</summary>
	Task<ConstructionTaskDto> SaveTaskAsync(SaveConstructionTaskDto input);

	/// <summary>Coût d'une tâche.</summary>
	Task<ConstructionCostDto> GetTaskCostAsync(Guid taskId);

	/// <summary>Commandes liées à une tâche.</summary>
	Task<List<ConstructionOrderDto>> GetTaskOrdersAsync(Guid taskId);

	/// <summary>Coût d'un chantier.</summary>
	Task<ConstructionCostDto> GetSiteCostAsync(CarrierRef site);

	/// <param name="reason">Motif éventuel du changement de statut.</param>
	Task SetTaskStatusAsync(Guid id, ConstructionTaskStatus status, string? reason = null);

	/// <summary>Tâches susceptibles de bloquer le démarrage de <paramref name="taskId"/>.</summary>
	Task<List<ConstructionBlockerDto>> GetBlockerCandidatesAsync(Guid taskId);

	/// <summary>Tâches du chantier d'une phase qui peuvent bloquer une tâche (hors la tâche elle-même).</summary>
	Task<List<ConstructionBlockerDto>> GetPossibleBlockersAsync(Guid phaseId, Guid? taskId = null);

	/// <summary>Force le démarrage d'une tâche, avec un motif.</summary>
	Task ForceStartAsync(Guid taskId, string reason);

	/// <summary>
	/// Paged task listing driven by the request's filters.
	/// </summary>
	Task<PagedResultDto<ConstructionTaskDto>> GetPagedAsync(PagedConstructionTaskRequestDto input);

	/// <summary>Nombre de tâches ouvertes affectées à l'utilisateur connecté.</summary>
	Task<int> GetOpenCountForCurrentUserAsync();

	/// <summary>Tâches ouvertes affectées à l'utilisateur connecté.</summary>
	Task<List<ConstructionTaskDto>> GetOpenForCurrentUserAsync();
}
