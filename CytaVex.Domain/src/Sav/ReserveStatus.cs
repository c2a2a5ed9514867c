namespace CytaVex.Sav;

public enum ReserveStatus
{
    /// <summary>
    /// Zero value, so a new reserve defaults to Open.
    /// </summary>
    Open = 0,
    Planned = 1,
    Resolved = 2,
    Rejected = 3,

    // The planned state under the names the SAV screens use (same stored value).
    Assigned = Planned,
    Working = Planned,
    Withdrawn = Planned,
}
