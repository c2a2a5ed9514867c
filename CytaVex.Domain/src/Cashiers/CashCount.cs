using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Cashiers;

/// <summary>
/// Arrêté de caisse : the cash counted on a day against the balance the movements give; a
/// difference is booked by its own cash movement.
/// </summary>
[Table("CashCount", Schema = "cashiers")]
public class CashCount : CompanyEntityBase<Guid>
{
    public DateTime Date { get; set; }

    public decimal Counted { get; set; }

    public decimal Expected { get; set; }

    public string? Note { get; set; }

    /// <summary>The cash movement that books the difference, if there is one.</summary>
    public Guid? DifferenceCashierId { get; set; }
}
