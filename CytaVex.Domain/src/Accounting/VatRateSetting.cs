using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Accounting;

/// <summary>
/// Historique des taux TVA applicables. Permet de retrouver le taux en vigueur
/// à une date donnée pour les écritures passées (cohérence comptable).
/// </summary>
[Table("VatRateSettings", Schema = "accounting")]
public class VatRateSetting : CompanyEntityBase<Guid>
{
    public string Name { get; set; } = string.Empty;

    public int  Percent       { get; set; }
    /// <summary>
    /// Both bounds are inclusive and compared by date only, and a null EffectiveTo leaves the rate
    /// open-ended. For example, EffectiveTo on 31 Dec still applies all day.
    /// </summary>
    public DateTime EffectiveFrom { get; set; }
    public DateTime? EffectiveTo   { get; set; }

    /// <summary>Vrai si le taux est valide pour la date donnée.</summary>
    public bool AppliesOn(DateTime date) =>
        EffectiveFrom.Date <= date.Date &&
        (EffectiveTo is null || EffectiveTo.Value.Date >= date.Date);
}
