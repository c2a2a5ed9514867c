using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Accounting;

/// <summary>
/// Default thresholds are a 3-day duplicate window and a median-distance factor of 10.
/// </summary>
[Table("ReviewPolicies", Schema = "acc")]
public class ReviewPolicy : CompanyEntityBase<Guid>
{
    /// <summary>Fenêtre en jours pour la détection des doublons.</summary>
    public int DuplicateWindowDays { get; set; } = 3;

    /// <summary>Facteur de distance à la médiane pour la détection d'aberrations.</summary>
    public int AtypicalFactor { get; set; } = 10;
}
