using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Accounting;

/// <summary>
/// Immobilisation: bought on a date for a cost and depreciated straight-line over its years;
/// a disposal records its date and sale price.
/// </summary>
[Table("FixedAssets", Schema = "acc")]
public class FixedAsset : CompanyEntityBase<Guid>
{
    [Required, MaxLength(200)]
    public string Label { get; set; } = string.Empty;

    public DateTime AcquisitionDate { get; set; }

    [Column(TypeName = "decimal(18,2)")]
    public decimal Cost { get; set; }

    public int DurationYears { get; set; }

    public bool IsDisposed { get; set; }

    public DateTime? DisposedAt { get; set; }

    [Column(TypeName = "decimal(18,2)")]
    public decimal? SalePrice { get; set; }
}
