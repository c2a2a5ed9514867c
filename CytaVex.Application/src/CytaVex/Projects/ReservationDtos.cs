using CytaVex.Rentals;

namespace CytaVex.Projects;

public sealed class ReservationOptionDto
{
    public Guid Id { get; set; }
    public Guid UnitId { get; set; }
    public string UnitKind { get; set; } = string.Empty;
    public Guid ClientId { get; set; }
    /// <summary>
    /// Deadline of the option; ExpiredAt stays null until the hold actually lapses.
    /// </summary>
    public DateTime OptionUntil { get; set; }
    public decimal DepositRequired { get; set; }
    /// <summary>
    /// Paid amount is tracked apart from the required one, so a partial deposit is representable.
    /// </summary>
    public decimal DepositPaid { get; set; }
    public ReservationOptionStatus Status { get; set; }
    public DateTime? ConfirmedAt { get; set; }
    public DateTime? ExpiredAt { get; set; }
    // Remboursement / pénalité retenue à l'annulation (null tant que l'option est active).
    public DepositOutcome? CancelOutcome { get; set; }
    public string? CancelReason { get; set; }
}

// OptionDays = durée d'option en JOURS.
public sealed class ReservationPolicyDto
{
    /// <summary>
    /// Defaults to seven days when no policy value is given.
    /// </summary>
    public int OptionDays { get; set; } = 7;
    /// <summary>
    /// Both deposit rules are nullable; either may be absent.
    /// </summary>
    public decimal? DepositPercent { get; set; }
    public decimal? DepositFixed { get; set; }
}

// Résultat d'une annulation : indique si l'opération a été exécutée.
public sealed class ReservationCancelResultDto
{
    public bool Executed { get; set; }
}
