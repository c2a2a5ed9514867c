using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Hr;

/// <summary>A kind of expense report line (transport, meals …); an inactive one is no longer offered.</summary>
[Table("ExpenseCategories", Schema = "hr")]
public class ExpenseCategory : CompanyEntityBase<Guid>
{
    [Required, MaxLength(150)]
    public string Name { get; set; } = string.Empty;

    public bool IsActive { get; set; } = true;
}
