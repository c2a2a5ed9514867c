namespace CytaVex.Chantier;

/// <summary>
/// Part d'une journée passée sur d'autres chantiers, et lesquels.
/// </summary>
public sealed class TimeElsewhereDto
{
    public decimal Fraction { get; set; }
    public string Sites { get; set; } = string.Empty;
}

public sealed class TimeWeekRowDto
{
    public Guid EmployeeId { get; set; }
    public string EmployeeName { get; set; } = string.Empty;

    /// <summary>
    /// 7 valeurs : la fraction de journée travaillée sur ce chantier, jour par jour.
    /// </summary>
    public decimal[] Fractions { get; set; } = new decimal[7];

    /// <summary>Pour chacun des 7 jours, le temps passé sur d'autres chantiers.</summary>
    public TimeElsewhereDto[] Elsewhere { get; set; } = Enumerable.Range(0, 7).Select(_ => new TimeElsewhereDto()).ToArray();
    /// <summary>
    /// Counts only time on this site; time logged in Elsewhere is not included.
    /// </summary>
    public decimal TotalDays => Fractions.Sum();

    /// <summary>Coût imputé à ce chantier pour la semaine.</summary>
    public decimal TotalCost { get; set; }
}

public sealed class TimeWeekDto
{
    public DateTime WeekStart { get; set; }
    public List<TimeWeekRowDto> Rows { get; set; } = [];

    /// <summary>Semaine clôturée.</summary>
    public bool IsLocked { get; set; }

    /// <summary>Qui a clôturé cette semaine.</summary>
    public string? LockedBy { get; set; }
    /// <summary>
    /// Derived from the rows on each read, so it always matches them and cannot be set directly.
    /// </summary>
    public decimal TotalDays => Rows.Sum(row => row.TotalDays);

    /// <summary>Coût du chantier pour la semaine.</summary>
    public decimal TotalCost => Rows.Sum(row => row.TotalCost);
}
