/*
 * Defines a named leave type. New types count against the leave balance and are active unless
 * these flags are cleared.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Hr;

[Table("LeaveTypes", Schema = "hr")]
public class LeaveType : CompanyEntityBase<Guid>
{
    [Required] [MaxLength(80)] public string Name { get; set; } = string.Empty;
    public bool CountsAgainstBalance { get; set; } = true;
    public bool IsActive { get; set; } = true;
}
