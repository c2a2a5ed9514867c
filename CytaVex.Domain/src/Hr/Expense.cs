/*
 * Stores an expense claim by an employee with its category, amount, carrier link, justification
 * file and approval decision.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Carriers;
using CytaVex.Company;

namespace CytaVex.Hr;

[Table("Expenses", Schema = "hr")]
public class Expense : CompanyEntityBase<Guid>
{
    public Guid EmployeeId { get; set; }
    public Guid CategoryId { get; set; }
    public DateTime Date { get; set; }
    public decimal Amount { get; set; }
    [MaxLength(300)] public string? Note { get; set; }
    [MaxLength(30)] public string? CarrierType { get; set; }
    public Guid? CarrierId { get; set; }
    public Guid? ProjectId { get; set; }

    /// <summary>Carrier view built from the stored type and id. Never stored.</summary>
    [NotMapped]
    public CarrierRef? Carrier => CarrierRef.Of(CarrierType, CarrierId);

    /// <summary>Pass null to clear. The project slot is only filled for a
    /// promotion carrier.</summary>
    public void SetCarrier(CarrierRef? carrier)
    {
        CarrierType = carrier?.Kind;
        CarrierId = carrier?.Id;
        // Only a "promotion" kind copies its Id into ProjectId. Any other kind or null clears
        // ProjectId, even if it was set before.
        ProjectId = carrier?.Kind == "promotion" ? carrier?.Id : null;
    }
    public Guid? JustificationFileId { get; set; }
    public ExpenseStatus Status { get; set; }
    public bool IsOverCeiling { get; set; }
    [MaxLength(100)] public string? DecidedBy { get; set; }
    public DateTime? DecidedAt { get; set; }
    [MaxLength(300)] public string? DecisionNote { get; set; }
    public Guid? CashierId { get; set; }
}
