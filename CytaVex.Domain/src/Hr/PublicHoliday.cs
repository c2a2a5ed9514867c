using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Hr;

/// <summary>Jour férié: not counted as a leave day. A movable one is re-dated every year.</summary>
[Table("PublicHolidays", Schema = "hr")]
public class PublicHoliday : CompanyEntityBase<Guid>
{
    [Required, MaxLength(150)]
    public string Name { get; set; } = string.Empty;

    public DateTime Date { get; set; }

    public bool IsMovable { get; set; }
}
