/*
 * Each of the six hooks runs just before EF Core sends a command: readers, non-queries (row
 * counts) and scalars, each in a blocking and an async form. The hooks wait for _latency and then
 * hand back the result they were given, so the command goes on as it would without the delay.
 */
using System.Data.Common;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace CytaVex.EntityFrameworkCore;

/// <summary>
/// Delays every database command by a fixed time, to try the program against a slow server.
/// Requested through the environment variable CYTAVEX_DB_LATENCY_MS.
/// </summary>
public sealed class LatencyInjectionInterceptor : DbCommandInterceptor
{
    public const string EnvironmentVariable = "CYTAVEX_DB_LATENCY_MS";

    private readonly TimeSpan _latency;

    /// <summary>
    /// The span is taken as given; Requested() yields only positive ones, such as 250 ms for "250".
    /// </summary>
    public LatencyInjectionInterceptor(TimeSpan latency) => _latency = latency;

    /// <summary>The requested latency, or null when none (or no positive number) is set.</summary>
    public static TimeSpan? Requested()
        => int.TryParse(Environment.GetEnvironmentVariable(EnvironmentVariable), out var ms) && ms > 0
            ? TimeSpan.FromMilliseconds(ms)
            : null;

    public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result)
    {
        // Blocks the calling thread for the whole delay.
        Thread.Sleep(_latency);
        return result;
    }

    public override async ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result, CancellationToken cancellationToken = default)
    {
        // Waits without blocking a thread; a cancelled token ends the wait with a
        // TaskCanceledException before the command is sent.
        await Task.Delay(_latency, cancellationToken);
        return result;
    }

    /// <summary>
    /// Commands that return only a row count wait the same.
    /// </summary>
    public override InterceptionResult<int> NonQueryExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<int> result)
    {
        Thread.Sleep(_latency);
        return result;
    }

    public override async ValueTask<InterceptionResult<int>> NonQueryExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<int> result, CancellationToken cancellationToken = default)
    {
        await Task.Delay(_latency, cancellationToken);
        return result;
    }

    /// <summary>
    /// Commands returning a single value wait the same.
    /// </summary>
    public override InterceptionResult<object> ScalarExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<object> result)
    {
        Thread.Sleep(_latency);
        return result;
    }

    public override async ValueTask<InterceptionResult<object>> ScalarExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<object> result, CancellationToken cancellationToken = default)
    {
        await Task.Delay(_latency, cancellationToken);
        return result;
    }
}
