using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Projects;

/// <summary>
/// The company's rules for options: how many days an option lasts and the deposit it requires
/// (a percentage of the unit's price, at least the fixed amount).
/// </summary>
[Table("ReservationPolicies")]
public class ReservationPolicy : CompanyEntityBase<Guid>
{
    public int OptionDays { get; set; } = 7;
    public decimal? DepositPercent { get; set; }
    public decimal? DepositFixed { get; set; }
}
