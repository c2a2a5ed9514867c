using System;

namespace CytaVex.Purchases;

// SituationLine : Ligne de relevé d'avancement.
public sealed record SituationLine(
    Guid SituationId,
    int Number,
    DateTime Date,
    decimal AmountInclTax,
    decimal Retention,
    int VatRate,
    decimal UnitPriceExclTax);
