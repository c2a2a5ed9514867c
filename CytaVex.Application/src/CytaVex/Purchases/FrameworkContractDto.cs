using CytaVex.Enums;

namespace CytaVex.Purchases;

/// <summary>Accord-cadre avec son état de consommation.</summary>
public sealed class FrameworkContractDto
{
    public Guid Id { get; set; }
    public Guid SupplierId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string SupplierName { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public decimal Ceiling { get; set; }
    public DateTime StartDate { get; set; } = DateTime.Today;
    public DateTime? EndDate { get; set; }
    public string? Notes { get; set; }
    public FrameworkContractStatus Status { get; set; }

    /// <summary>Tout le travail confié sous l'accord (commandes non annulées).</summary>
    public decimal Consumed { get; set; }

    /// <summary>Crédit laissé : ce qu'il reste avant d'atteindre le plafond.</summary>
    public decimal Remaining => Math.Max(0m, Ceiling - Consumed);

    /// <summary>
    /// A zero or negative ceiling reports 0 % and never triggers the near-ceiling alert.
    /// </summary>
    public decimal Percent => Ceiling > 0 ? Math.Round(Consumed / Ceiling * 100m, 1) : 0m;
    public int OrderCount { get; set; }
    /// <summary>Alerte à partir de 80 % consommés — marché actif seulement.</summary>
    public bool IsNearCeiling => Status == FrameworkContractStatus.Active && Percent >= 80m;
    /// <summary>
    /// The end date itself still counts as valid; the contract expires the following day.
    /// </summary>
    public bool IsExpired => EndDate is { } end && end.Date < DateTime.Today;
}
