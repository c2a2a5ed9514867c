namespace CytaVex.Rentals;

/// <summary>O que acontece ao caução na saída.</summary>
public enum DepositOutcome
{
    /// <summary>
    /// Zero value, so a deposit reads as Held until an exit outcome is set.
    /// </summary>
    Held = 0,
    Refunded = 1,
    Withheld = 2,
    None = Held,
    EnAttente = Held,
    Rendue = Refunded,
    Retenue = Withheld,
    WithheldForDamages = Withheld,
}
