/*
 * Holds expense settings: an optional monthly ceiling and a justification threshold, 2000 unless
 * set.
 */
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Hr;

[Table("ExpensePolicies", Schema = "hr")]
public class ExpensePolicy : CompanyEntityBase<Guid>
{
    public decimal? MonthlyCeiling { get; set; }
    public decimal JustificationThreshold { get; set; } = 2000m;
}
