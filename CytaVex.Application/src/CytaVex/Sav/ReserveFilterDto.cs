/*
 * Optional criteria for listing reserves, plus the two dashboard counts of open and overdue
 * reserves.
 */
namespace CytaVex.Sav;

public sealed class ReserveFilterDto
{
    public Guid? ProjectId { get; set; }
    public Guid? PropertyId { get; set; }
    public Guid? ClientId { get; set; }
    public ReserveStatus? Status { get; set; }
    public ReserveSeverity? Severity { get; set; }
    /// <summary>
    /// A plain bool, so it defaults to false, unlike the nullable criteria around it.
    /// </summary>
    public bool OverdueOnly { get; set; }
    public string? Search { get; set; }
}

/// <summary>
/// Les deux comptes du tableau de bord.
/// </summary>
public sealed class ReserveCountDto
{
    public int Open { get; set; }
    public int Overdue { get; set; }
}
