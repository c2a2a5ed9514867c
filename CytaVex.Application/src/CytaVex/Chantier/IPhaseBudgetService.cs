namespace CytaVex.Chantier;

/// <summary>
/// Budget / engagé / facturé / payé par phase de chantier, d'après les commandes confirmées imputées à chaque phase
/// et les dépenses imputées directement à une phase.
/// </summary>
public interface IPhaseBudgetService : IApplicationService
{
    /// <summary>
    /// Lists every phase of the site in order, even phases with no orders or expenses.
    /// </summary>
    Task<PhaseBudgetReportDto> GetReportAsync(Carriers.CarrierRef site);

    /// <summary>Enregistre (ou efface si null) le budget prévu d'une phase.</summary>
    Task SaveBudgetAsync(Guid phaseId, decimal? budget);
}

/// <summary>
/// Direct expenses are not part of the unallocated total.
/// </summary>
public class PhaseBudgetReportDto
{
    /// <summary>
    /// One row per phase of the site, in phase order.
    /// </summary>
    public List<PhaseBudgetRowDto> Phases { get; set; } = [];

    /// <summary>Achats confirmés du bâtiment pas encore imputés à une phase : non couverts par les barres.</summary>
    public decimal Unallocated { get; set; }

    /// <summary>Nombre de commandes de travaux concernées par <see cref="Unallocated"/>.</summary>
    public int UnallocatedOrderCount { get; set; }

    public bool HasAnyBudget => Phases.Any(row => row.Budget.HasValue);
    public decimal BudgetTotal => Phases.Sum(row => row.Budget ?? 0);
    public decimal CommittedTotal => Phases.Sum(row => row.Committed);
    public decimal InvoicedTotal => Phases.Sum(row => row.Invoiced);
    public decimal PaidTotal => Phases.Sum(row => row.Paid);

    /// <summary>Sum of the gaps of the budgeted phases; null when no phase has a budget.</summary>
    public decimal? GapTotal => HasAnyBudget ? Phases.Where(row => row.Gap.HasValue).Sum(row => row.Gap!.Value) : null;
}
