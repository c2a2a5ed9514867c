namespace CytaVex.Sales;

/// <summary>
/// Devis qui arrivent à expiration dans les 3 jours : ils sont signalés pour que le commercial
/// les relance. Ce n'est pas un statut du devis : un devis encore dans les délais.
/// </summary>
public static class QuoteExpiry
{
    /// <summary>Fenêtre d'alerte avant expiration, en jours.</summary>
    public const int LeadDays = 3;

    /// <summary>Le devis expire dans les <see cref="LeadDays"/> jours (et n'est pas déjà expiré).</summary>
    public static bool IsExpiringOn(DateTime validUntil, DateTime today)
        => validUntil.Date >= today.Date &&
           validUntil.Date <= today.Date.AddDays(LeadDays);

    /// <summary>Jours restants avant l'expiration ; <c>0</c> si déjà expiré.</summary>
    public static int DaysLeft(DateTime validUntil, DateTime today)
        => Math.Max(0, (validUntil.Date - today.Date).Days);
}
