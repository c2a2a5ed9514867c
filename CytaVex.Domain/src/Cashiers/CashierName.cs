using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Domain;

namespace CytaVex.Cashiers;

/// <summary>
/// A named cash desk; the default one receives the movements entered without a desk.
/// </summary>
[Table("CashierName", Schema = "cashiers")]
public class CashierName : FullAuditedEntity<Guid>
{
    public string Name { get; set; }

    public bool IsDefault { get; set; }

    public ICollection<Cashier> Cashiers { get; set; } = new List<Cashier>();
}
