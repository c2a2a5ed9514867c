namespace CytaVex.Modules.Rentals.ViewModels;

/// <summary>Une tranche d'ancienneté pour le filtre, avec son libellé.</summary>
/// <param name="Value">Null pour ≪ Tous ≫.</param>
public sealed record ArrearsBucketOption(ArrearsBucket? Value, string Label);
