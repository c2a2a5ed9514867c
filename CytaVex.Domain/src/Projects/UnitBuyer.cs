using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;
using CytaVex.Crm;

namespace CytaVex.Projects;

/// <summary>
/// One of the buyers of a unit, with its share of the price; the primary buyer is the unit's
/// client.
/// </summary>
[Table("UnitBuyers")]
public class UnitBuyer : CompanyEntityBase<Guid>
{
    public PropertyKind Kind { get; set; }
    public Guid PropertyId { get; set; }
    public Guid ClientId { get; set; }

    /// <summary>Percent of the unit's sale price, e.g. 50 for half of it.</summary>
    public decimal SharePercent { get; set; }
    public bool IsPrimary { get; set; }
    public int Rank { get; set; }
}
