namespace CytaVex.Modularity;

/// <summary>
/// How many days of lateness call for each note.
///
/// A product's numbers, not the module's.
/// </summary>
/// <param name="CourteousDays">Days late before advising the courteous note.</param>
/// <param name="FirmDays">Days late before advising the firm note.</param>
/// <param name="FormalNoticeDays">Days late before advising the formal notice.</param>
public sealed record DunningThresholds(
    int CourteousDays = 7,
    int FirmDays = 30,
    int FormalNoticeDays = 60)
{
    /// <summary>The thresholds used when a product sets none.</summary>
    public static readonly DunningThresholds Default = new();

    /// <summary>
    /// The note the lateness calls for, or none yet.
    ///
    /// A note is only ever ADVISED from here. Lateness alone is a simple
    /// arithmetic fact; deciding that a letter is sent over it is not.
    /// </summary>
    public DunningLevel? Advise(int daysLate)
    {
        // Thresholds are checked from the most severe down, so the highest one reached wins. Each
        // is inclusive. With the defaults, 60 days gives FormalNotice and 45 gives Firm.
        if (daysLate >= FormalNoticeDays) return DunningLevel.FormalNotice;
        if (daysLate >= FirmDays) return DunningLevel.Firm;
        if (daysLate >= CourteousDays) return DunningLevel.Courteous;
        // Below CourteousDays nothing is advised, including zero or negative lateness.
        return null;
    }
}
