using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Financing;

/// <summary>One per-cashier slice of a single disbursement. A disbursement may
/// split across several cashiers.</summary>
[Table("CreditDisbursementLines", Schema = "financing")]
public class CreditDisbursementLine : CompanyEntityBase<Guid>
{
    /// <summary>
    /// The lines of one tranche share its TrancheId; each line records one cashier's Amount.
    /// </summary>
    public Guid TrancheId { get; set; }
    public Guid CashierId { get; set; }
    public Guid? ScheduleApartmentId { get; set; }
    public decimal Amount { get; set; }
}
