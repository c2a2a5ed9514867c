using System.Data.Common;
using System.Threading;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace CytaVex.EntityFrameworkCore;

/// <summary>Counts the commands the platform context sends to the database.</summary>
public sealed class QueryCountingInterceptor : DbCommandInterceptor
{
    private static long _count;

    /// <summary>Commands executed since the process started.</summary>
    public static long Count => Interlocked.Read(ref _count);

    public override DbCommand CommandInitialized(CommandEndEventData eventData, DbCommand result)
    {
        Interlocked.Increment(ref _count);
        return result;
    }
}
