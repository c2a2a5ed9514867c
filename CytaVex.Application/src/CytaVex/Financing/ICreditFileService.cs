using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Clients;

namespace CytaVex.Financing;

/// <summary>
/// Bank files, their document checklists, and their fees.
/// </summary>
public interface ICreditFileService
{
    /// <summary>
    /// Inactive banks are left out unless includeInactive is set.
    /// </summary>
    Task<List<BankDto>> GetBanksAsync(bool includeInactive = false);

    /// <summary>
    /// Bank name, short name and active flag are saved together in one call.
    /// </summary>
    Task<BankDto> SaveBankAsync(Guid id, string name, string shortName, bool isActive);

    /// <summary>Replaces a bank's document template catalogue.</summary>
    Task<BankDto> SaveBankTemplateAsync(Guid bankId, List<BankDocumentTemplateDto> templates);

    /// <summary>
    /// A null filter is accepted by the signature.
    /// </summary>
    Task<List<CreditFileDto>> GetFilesAsync(CreditFileFilterDto? filter = null);

    Task<CreditFileDto> GetFileAsync(Guid id);

    /// <summary>
    /// Creates or updates a file.
    /// </summary>
    Task<CreditFileDto> SaveFileAsync(SaveCreditFileDto input);

    /// <summary>
    /// Dépôt du dossier: stamps the deposit date.
    /// </summary>
    Task<CreditFileDto> DepositAsync(Guid id, DateTime date);

    /// <summary>
    /// Records the approval, optionally valid until a given date.
    /// </summary>
    Task<CreditFileDto> ApproveAsync(Guid id, DateTime date, decimal approvedAmount, DateTime? approvalValidUntil = null);

    /// <summary>
    /// Approvals whose validity runs out within the given number of days.
    /// </summary>
    Task<List<CreditFileDto>> GetApprovalsRunningOutAsync(int withinDays = 15);

    /// <summary>
    /// A rejection records the date and the reason.
    /// </summary>
    Task<CreditFileDto> RejectAsync(Guid id, DateTime date, string reason);

    /// <summary>Pièce reçue: stamps the date the document was provided.</summary>
    Task<CreditFileDto> ProvideDocumentAsync(Guid documentId, DateTime date, Guid? attachmentId = null);

    /// <summary>
    /// A not-applicable document needs a reason, unlike one that is provided.
    /// </summary>
    Task<CreditFileDto> MarkDocumentNotApplicableAsync(Guid documentId, string reason);

    /// <summary>A manual document line on a file, due in 7 days unless said otherwise.</summary>
    Task<CreditFileDto> AddDocumentAsync(Guid fileId, string name, int dueDays = 7);
}
