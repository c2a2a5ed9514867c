namespace CytaVex.Agendas;

public sealed class AppointmentOutcomeReportDto
{
    public int Total { get; set; }
    public int Honored { get; set; }
    public int Missed { get; set; }
    public int Cancelled { get; set; }
    public int Open { get; set; }
    /// <summary>
    /// The rate's scale is not fixed by this type: 3 missed out of 12 could be 0.25 or 25.
    /// </summary>
    public double MissedRate { get; set; }
}
