using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Validations;

/// <summary>
/// When an act needs an approver: above Threshold (or always), decided by a member of the
/// approver role. At most one rule per act type.
/// </summary>
[Table("ValidationRules", Schema = "app")]
public class ValidationRule : CompanyEntityBase<Guid>
{
    public ValidationActType ActType { get; set; }
    public decimal Threshold { get; set; }
    public bool AlwaysRequired { get; set; }
    public long ApproverRoleId { get; set; }
    public bool IsEnabled { get; set; }
}
