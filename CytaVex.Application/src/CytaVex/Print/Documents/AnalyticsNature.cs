using System.Collections.Generic;

namespace CytaVex.Print.Documents;

/// <summary>Une ligne du détail analytique : libellé, date, montant.</summary>
public sealed record AnalyticsPiece(string Label, string Date, string Amount);

/// <summary>Un groupe nature du détail analytique, son total et ses pièces.</summary>
public sealed record AnalyticsNature(
    string NatureKey,
    string Total,
    IReadOnlyList<AnalyticsPiece> Pieces);
