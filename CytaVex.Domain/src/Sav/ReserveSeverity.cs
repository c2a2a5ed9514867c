namespace CytaVex.Sav;

public enum ReserveSeverity
{
    /// <summary>
    /// Ordered by rising severity; the default, zero, is Minor.
    /// </summary>
    Minor = 0,
    Major = 1,
    Urgent = 2,

    /// <summary>The urgent severity, as the SAV screens call a blocking reserve.</summary>
    Blocking = Urgent,
}
