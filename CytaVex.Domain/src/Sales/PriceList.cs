using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;
using CytaVex.Crm;

namespace CytaVex.Sales;

/// <summary>Grille tarifaire d'un programme (Lot 7) : tarif au m² par catégorie de bien.</summary>
[Table("PriceLists", Schema = "sales")]
public class PriceList : CompanyEntityBase<Guid>
{
    public Guid ProjectId { get; set; }

    /// <summary>Nom de la phase tarifaire, ex. Lancement, Intermédiaire, Finition.</summary>
    [Required, StringLength(100)]
    public string PhaseName { get; set; } = string.Empty;
    /// <summary>
    /// The phase starts on this date; nothing here stores when it ends.
    /// </summary>
    public DateTime StartDate { get; set; }

    /// <summary>Une grille archivée reste consultable mais ne sert plus aux ventes.</summary>
    public bool IsArchived { get; set; }

    /// <summary>
    /// Starts as an empty list, never null.
    /// </summary>
    public List<PriceListLine> Lines { get; set; } = [];
}

/// <summary>Ligne de grille : un tarif au m² pour un type de bien, éventuellement un T4/T3 précis.</summary>
[Table("PriceListLines", Schema = "sales")]
public class PriceListLine : CompanyEntityBase<Guid>
{
    public Guid PriceListId { get; set; }
    public PriceList PriceList { get; set; } = null!;

    public PropertyKind PropertyKind { get; set; }

    /// <summary>Précise un T4 ou un T3 pour les appartements ; null pour tout autre type.</summary>
    public Guid? ApartmentTypeId { get; set; }

    /// <summary>Tarif au m² ; renseigné pour le terrain et les locaux.</summary>
    public decimal? PricePerSqm { get; set; }

    /// <summary>Montant fixe ; renseigné pour les places de parking et les caves.</summary>
    public decimal? FixedPrice { get; set; }
}
