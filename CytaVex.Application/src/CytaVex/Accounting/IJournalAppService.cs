using CytaVex.Authorization;

namespace CytaVex.Accounting;

/// <summary>Consultation du journal / grand livre. Créer ou extourner une écriture exige la permission <c>Ledger</c>.</summary>
public interface IJournalAppService
{
    /// <summary>
    /// Reads every journal entry, with no date bound.
    /// </summary>
    Task<List<JournalEntry>> GetEntriesAsync();

    /// <summary>Écritures comprises entre deux dates.</summary>
    Task<List<JournalEntry>> GetEntriesAsync(DateTime? from, DateTime? to);

    /// <summary>
    /// Reads a single journal entry by id.
    /// </summary>
    Task<JournalEntry> GetEntryAsync(Guid id);

    /// <summary>Écritures portant la référence donnée.</summary>
    Task<List<JournalEntry>> GetEntriesByReferenceAsync(string reference);

    /// <summary>Écritures dont la référence commence par le préfixe donné.</summary>
    Task<List<JournalEntry>> GetEntriesByReferencePrefixAsync(string prefix);

    /// <summary>Écriture manuelle. Permission Ledger.</summary>
    [RequiresPermission("Permissions.Accounting.Ledger")]
    Task<JournalEntry> CreateEntryAsync(JournalEntry entry);

    /// <summary>Extourne une écriture. Permission Ledger.</summary>
    [RequiresPermission("Permissions.Accounting.Ledger")]
    Task<JournalEntry> ReverseEntryAsync(Guid id, string? reason = null);

    /// <summary>
    /// Like creating or reversing, this declaration carries the Ledger permission attribute.
    /// </summary>
    [RequiresPermission("Permissions.Accounting.Ledger")]
    Task DeleteEntryAsync(Guid id);
}
