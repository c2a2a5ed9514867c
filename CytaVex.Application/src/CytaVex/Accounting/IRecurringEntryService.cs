/*
 * Contract for recurring entries: list, save by DTO and delete by id, then generate one month's
 * entries.
 */
namespace CytaVex.Accounting;

public interface IRecurringEntryService
{
    Task<List<RecurringEntryDto>> GetAllAsync();

    Task<RecurringEntryDto> SaveAsync(RecurringEntryDto input);

    Task DeleteAsync(Guid id);

    /// <summary>Génère les écritures récurrentes du mois.</summary>
    Task<RecurringRunDto> GenerateAsync(int year, int month);
}
