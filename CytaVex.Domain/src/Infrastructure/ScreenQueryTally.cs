/*
 * Accumulates the number of SQL queries and their total milliseconds for the current screen label.
 * Count is called per query from any thread; Drain returns the totals, zeroes them and switches
 * the label, while Peek reads them without resetting.
 */
namespace CytaVex.Infrastructure;

public static class ScreenQueryTally
{
    /// <summary>
    /// Volatile so a label set by Drain on one thread is seen by others reading it.
    /// </summary>
    private static volatile string _screen = "startup";

    private static long _queries;

    private static long _sqlMilliseconds;

    public static void Count(long milliseconds)
    {
        Interlocked.Increment(ref _queries);

        Interlocked.Add(ref _sqlMilliseconds, milliseconds);
    }

    public static (string Screen, long Queries, long Sql) Peek() =>
        (_screen, Interlocked.Read(ref _queries), Interlocked.Read(ref _sqlMilliseconds));

    public static (string Screen, long Queries, long Sql) Drain(string nextScreen)
    {
        // Exchange returns each old counter and zeroes it in one atomic step per counter.
        var drained = (_screen, Interlocked.Exchange(ref _queries, 0), Interlocked.Exchange(ref _sqlMilliseconds, 0));

        _screen = nextScreen;

        return drained;
    }
}
