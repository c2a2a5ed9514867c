using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;
using CytaVex.Crm;

namespace CytaVex.Sales;

[Table("CommissionRates", Schema = "sales")]
public class CommissionRate : CompanyEntityBase<Guid>
{
    /// <summary>
    /// Commercial users are keyed by long ids, not Guids.
    /// </summary>
    public long SellerUserId { get; set; }
    public decimal Percent { get; set; }
    /// <summary>Montant fixe en DA ; s'il est renseigné il prime sur le pourcentage.</summary>
    public decimal? FixedAmount { get; set; }

    /// <summary>Null = taux par défaut pour tous les types de bien.</summary>
    public PropertyKind? PropertyKind { get; set; }
}
