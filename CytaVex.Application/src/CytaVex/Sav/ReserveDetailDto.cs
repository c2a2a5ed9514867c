using CytaVex.Files.Dtos;

namespace CytaVex.Sav;

/// <summary>
/// Le dossier d'un réserve : l'entrée, l'historique des replanifications et les courriers.
/// </summary>
public sealed class ReserveDetailDto
{
    /// <summary>
    /// Never null: each part starts as an empty DTO or list.
    /// </summary>
    public ReserveDto Reserve { get; set; } = new();
    public List<ReserveReplanDto> Replans { get; set; } = [];
    public List<DocumentItemDto> Letters { get; set; } = [];
}

public sealed class ReserveReplanDto
{
    public string Text { get; set; } = string.Empty;
}

/// <summary>
/// Le bilan d'un projet : la marge, et les réserves qui la
/// grignotent.
/// </summary>
public sealed class ProjectSavSummaryDto
{
    /// <summary>
    /// Open, Resolved and Rejected need not add up to Total if other statuses exist.
    /// </summary>
    public int Total { get; set; }
    public int Open { get; set; }
    public int Resolved { get; set; }
    public int Rejected { get; set; }
    public decimal ProvisionalCost { get; set; }
    /// <summary>
    /// Sums only the costs recorded; WithoutActualCost tells how many reserves it is still missing.
    /// </summary>
    public decimal ActualCost { get; set; }

    /// <summary>Combien de coûts réels manquent.</summary>
    public int WithoutActualCost { get; set; }
}
