using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Sales;

/// <summary>Plafond de remise (en pourcentage du prix de vente) par profil (Lot 7).</summary>
[Table("RoleDiscountCaps", Schema = "sales")]
public class RoleDiscountCap : CompanyEntityBase<Guid>
{
    public long RoleId { get; set; }
    /// <summary>
    /// A percentage of the sale price: 5 on a 10,000,000 price allows at most 500,000 off.
    /// </summary>
    public decimal MaxDiscountPercent { get; set; }
}
