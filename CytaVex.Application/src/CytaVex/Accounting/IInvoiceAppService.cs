using CytaVex.Domain;

namespace CytaVex.Accounting;

/// <summary>
/// Customer and supplier invoices: drafts, issue, credit notes and their journal entries.
/// </summary>
public interface IInvoiceAppService
{
    /// <summary>
    /// Null year or status means no filter on that criterion; direction defaults to customer
    /// invoices.
    /// </summary>
    Task<List<InvoiceDto>> GetAllAsync(int? year = null, InvoiceStatus? status = null,
        InvoiceDirection direction = InvoiceDirection.Customer);

    /// <summary>
    /// Paged listing driven by the request's filters.
    /// </summary>
    Task<PagedResultDto<InvoiceDto>> GetPagedAsync(PagedInvoiceRequestDto input);

    /// <summary>Nombre de factures par sens pour un exercice.</summary>
    Task<IReadOnlyDictionary<InvoiceDirection, int>> CountByDirectionAsync(int year);

    /// <summary>Totaux des factures pour un exercice et un sens.</summary>
    Task<InvoiceYearTotalsDto> GetYearTotalsAsync(int? year = null, InvoiceDirection direction = InvoiceDirection.Customer);

    /// <summary>Factures d'un client.</summary>
    Task<List<InvoiceDto>> GetForClientAsync(Guid clientId);

    /// <summary>
    /// Reads one invoice by id.
    /// </summary>
    Task<InvoiceDto> GetAsync(Guid id);

    /// <summary>Crée ou modifie un <b>brouillon</b> (sans numéro).</summary>
    Task<InvoiceDto> SaveDraftAsync(SaveInvoiceDto input);

    /// <summary>Compte de la dernière ligne de facture pour un couple client / fournisseur ;
    /// <c>null</c> si aucun historique exploitable.</summary>
    Task<Guid?> GetLastLineAccountAsync(Guid? clientId, Guid? supplierId);

    /// <summary>Émet un brouillon.</summary>
    Task<InvoiceDto> IssueAsync(Guid id);

    /// <summary>Émet un <b>avoir</b> sur la facture d'origine.</summary>
    Task<InvoiceDto> CreditAsync(Guid id, string? reason = null);

    /// <summary>Écritures comptables d'une facture.</summary>
    Task<List<JournalEntry>> GetJournalEntriesAsync(Guid invoiceId);

    /// <summary>
    /// Deletes an invoice that is still a draft.
    /// </summary>
    Task DeleteDraftAsync(Guid id);
}
