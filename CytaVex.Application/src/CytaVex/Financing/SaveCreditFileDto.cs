/*
 * Carries the editable fields of a credit file, with only ids for the apartment, client and bank,
 * and none of the names, status, dates or flags that CreditFileDto carries.
 */
using CytaVex.Domain;

namespace CytaVex.Financing;

public sealed class SaveCreditFileDto : IHasConcurrencyToken
{
    public byte[]? RowVersion { get; set; }
    public Guid Id { get; set; }
    public Guid ApartmentId { get; set; }
    public Guid ClientId { get; set; }
    public Guid BankId { get; set; }

    public string? Agency { get; set; }
    public string? AdvisorName { get; set; }
    public string? AdvisorPhone { get; set; }

    public decimal RequestedAmount { get; set; }
    public decimal PersonalContribution { get; set; }
    public string? Notes { get; set; }
    public Guid? PreviousFileId { get; set; }
}
