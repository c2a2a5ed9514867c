using CytaVex.Ai;
using CytaVex.Accounting;

namespace CytaVex.Modules.Accounting.Services;

/// <summary>
/// Supplier-invoice extraction for the worksheet — a thin façade over
/// <see cref="IPurchaseDocumentExtractor"/>, shaped for the dialog: the result
/// carries <b>display keys</b> the view translates, and the caller fills its own form.
/// The expense-account suggestion comes from <see cref="ISupplierAccountingHistoryService"/>.
/// </summary>
public class InvoiceExtractionService : IInvoiceExtractionService
{
    private readonly IPurchaseDocumentExtractor _extractor;
    private readonly ISupplierAccountingHistoryService _history;

    public InvoiceExtractionService(
        IPurchaseDocumentExtractor extractor,
        ISupplierAccountingHistoryService history)
    {
        _extractor = extractor;
        _history = history;
    }

    /// <summary>Maps the extractor's <b>stable key</b> to the worksheet's display key, ordinal.
    /// Unknown keys pass through unchanged.</summary>
    private static readonly Dictionary<string, string> InvoiceWording = new(StringComparer.Ordinal)
    {
        ["AiDocMissingSupplier"]  = "AiInvoiceMissingSupplier",
        ["AiDocMissingNumber"]    = "AiInvoiceMissingNumber",
        ["AiDocMissingDate"]      = "AiInvoiceMissingDate",
        ["AiDocMissingLines"]     = "AiInvoiceMissingLines",
        ["AiDocVatRateDropped"]   = "AiInvoiceVatRateDropped",
        ["AiDocTotalsMismatch"]   = "AiInvoiceTotalsMismatch",
        ["AiDocLinesMismatch"]    = "AiInvoiceLinesMismatch",
        ["AiDocUnavailable"]      = "AiInvoiceUnavailable",
        ["AiDocUnreadable"]       = "AiInvoiceUnreadable",
        ["AiDocEmpty"]            = "AiInvoiceEmpty",
    };

    /// <summary>
    /// Ordinal lookup: a key that differs only in case is not matched and reaches the view
    /// unchanged, e.g. "aidocempty" stays "aidocempty".
    /// </summary>
    private static string Said(string key) => InvoiceWording.TryGetValue(key, out var fr) ? fr : key;

    public async Task<InvoiceExtractionDto> ExtractAsync(
        byte[] content, string mediaType, CancellationToken cancellationToken = default)
    {
        var document = await _extractor.ReadAsync(
            content, mediaType, null, cancellationToken);

        // A rejected result carries only the rejection key and the journal entry id, and every
        // other field stays at its default. A missing key falls back to "AiDocUnavailable", which
        // the view shows as "AiInvoiceUnavailable".
        if (document.IsRejected)
        {
            // The rejection surfaces as data; only the journal entry id crosses the boundary.
            return new InvoiceExtractionDto
            {
                IsRejected = true,
                RejectionKey = Said(document.RejectionKey ?? "AiDocUnavailable"),
                JournalEntryId = document.JournalEntryId,
            };
        }

        // ToList builds the lines and warnings now, so the result holds no deferred query over the
        // extractor's document. Warnings keep their order, and each is translated through Said.
        return new InvoiceExtractionDto
        {
            SupplierName = document.SupplierSearchTerm,
            InvoiceNumber = document.DocumentNumber,
            InvoiceDate = document.DocumentDate,
            TotalExclTax = document.TotalExclTax,
            TotalVat = document.TotalVat,
            TotalInclTax = document.TotalInclTax,
            RetentionPercent = document.RetentionPercent,
            // Model output stays at the module boundary: the AI wire model -> the
            // module-facing shape; the wire model does not cross out of this module.
            Lines = document.Lines
                .Select(line => new ExtractedLineDto
                {
                    Description = line.Designation,
                    Quantity = line.Quantity,
                    UnitPrice = line.UnitPrice,
                    VatRate = line.VatRate,
                })
                .ToList(),
            Warnings = document.Warnings.Select(Said).ToList(),
            JournalEntryId = document.JournalEntryId,
        };
    }

    public Task<Guid?> SuggestExpenseAccountAsync(Guid supplierId) =>
        _history.MostFrequentExpenseAccountAsync(supplierId);

    /// <summary>
    /// ExtractAsync returns the journal entry id whether or not the document was rejected, so a
    /// decision can be recorded in either case.
    /// </summary>
    public void RecordDecision(Guid journalEntryId, AiDecision decision) =>
        _extractor.RecordDecision(journalEntryId, decision);
}
