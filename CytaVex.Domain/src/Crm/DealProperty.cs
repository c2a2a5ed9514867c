using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Crm;

/// <summary>One property of interest on a deal. A deal may carry several.</summary>
[Table("DealProperties", Schema = "crm")]
public class DealProperty : CompanyEntityBase<Guid>
{
    /// <summary>
    /// A deal can be lost on one property while others remain in play.
    /// </summary>
    public Guid DealId { get; set; }
    public Deal Deal { get; set; } = null!;
    public PropertyKind PropertyKind { get; set; }
    public Guid PropertyId { get; set; }

    /// <summary>Display label snapshot, taken at registration.</summary>
    [StringLength(300)] public string PropertyLabel { get; set; } = string.Empty;

    /// <summary>True once THIS property is marked lost.</summary>
    public bool IsLost { get; set; }
}
