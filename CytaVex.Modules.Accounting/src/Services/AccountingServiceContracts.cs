using CytaVex.Ai;
using CytaVex.Accounting;

namespace CytaVex.Modules.Accounting.Services;

/// <summary>Weight of a review alert, most serious first.</summary>
public enum ReviewSeverity
{
    Critical,
    Check,
    Minor
}

/// <summary>Reads a supplier invoice (PDF or picture) into a draft purchase invoice.</summary>
public interface IInvoiceExtractionService
{
    Task<InvoiceExtractionDto> ExtractAsync(byte[] content, string mediaType, CancellationToken cancellationToken = default);
    Task<Guid?> SuggestExpenseAccountAsync(Guid supplierId);
    void RecordDecision(Guid journalEntryId, AiDecision decision);
}

/// <summary>Reviews the ledger of a period (rules plus AI) and keeps the justifications.</summary>
public interface ILedgerReviewService
{
    Task<List<ReviewAlertDto>> ReviewAsync(DateTime from, DateTime to, CancellationToken cancellationToken = default);
    Task JustifyAsync(Guid entryId, string ruleKey, string comment);
    Task<ReviewPolicy> GetPolicyAsync();
    Task SavePolicyAsync(int duplicateWindowDays, int atypicalFactor);
}

/// <summary>Writes the monthly treasury narrative from the month's facts.</summary>
public interface ITreasuryNarrativeService
{
    Task<MonthlyNarrativeDto> NarrateAsync(int year, int month, CancellationToken cancellationToken = default);
}
