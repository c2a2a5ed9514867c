/*
 * Records an employee's monthly salary and daily cost, in force from EffectiveFrom, linked by
 * EmployeeId.
 */
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Hr;

[Table("EmployeeRateChanges", Schema = "hr")]
public class EmployeeRateChange : CompanyEntityBase<Guid>
{
    public Guid EmployeeId { get; set; }
    public DateTime EffectiveFrom { get; set; }
    public decimal MonthlySalary { get; set; }
    public decimal DailyCost { get; set; }
}
