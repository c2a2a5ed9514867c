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

    /// <summary>Appointments held, not held, and still to come.</summary>
    public int Completed { get; set; }
    public int NotCompleted { get; set; }
    public int Awaiting { get; set; }

    /// <summary>Appointments whose outcome was recorded (held or not held).</summary>
    public int OutcomeCoded { get; set; }

    /// <summary>Percentages, 0 to 100.</summary>
    public double ConversionRate { get; set; }
    public double NoShowRate { get; set; }
    public double CompletionRate { get; set; }
}
