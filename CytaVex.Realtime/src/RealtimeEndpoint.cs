using System;

namespace CytaVex.Realtime;

/// <summary>
/// Resolves the base address where the presence-hub executable is expected to be
/// reachable, from the SQL server the application connects to and the configured
/// hub port.
///
/// <para>
/// The hub is assumed to run on the SAME machine as SQL Server, so it is reached on the
/// same host name the main database connection uses.
/// The serverless <c>(localdb)</c> instance has no network listener, so it cannot be the
/// host: for that case this returns <c>null</c> and real-time is left inert.
/// </para>
/// </summary>
public static class RealtimeEndpoint
{
    /// <summary>
    /// Resolve the hub base address (e.g. <c>http://dbserver:5601/realtime</c>) from the SQL server
    /// string, or <c>null</c> when real-time cannot or should not operate (LocalDB, or an
    /// address that cannot be derived from the connection string).
    /// </summary>
    public static Uri Resolve(string sqlHost, int port = RealtimeContract.DefaultPort)
    {
        if (string.IsNullOrWhiteSpace(sqlHost))
        {
            return null;
        }

        // An out-of-range port would make the URI invalid or point somewhere meaningless, so
        // real-time stays off instead.
        if (port <= 0 || port > 65535)
        {
            return null;
        }

        var host = sqlHost.Trim();

        // "DBSERVER\SQLEXPRESS" -> "DBSERVER"; a named instance still lives on the host.
        var slash = host.IndexOf('\\');
        if (slash >= 0)
        {
            host = host.Substring(0, slash);
        }

        // Trim again because "HOST \SQLEXPRESS" leaves trailing spaces before the backslash; a
        // bare "\SQLEXPRESS" leaves nothing and yields null.
        host = host.Trim();
        if (host.Length == 0)
        {
            return null;
        }

        // LocalDB has no listener — never point the hub at it.
        if (host.StartsWith("(localdb)", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // The loopback cases ("." / "(local)") mean "this machine": use localhost.
        if (host == "." || host == "(local)")
        {
            host = "localhost";
        }

        // A bare IPv6 address has colons that would be read as a port separator; e.g. "fe80::1"
        // becomes "[fe80::1]". An already bracketed literal is left alone.
        if (host.Contains(':') && !host.StartsWith('['))
        {
            host = "[" + host + "]"; // IPv6 literal
        }

        // The path comes from the shared contract, so the client URL always matches the hub's
        // mapped endpoint.
        if (!Uri.TryCreate($"http://{host}:{port}{RealtimeContract.HubPath}", UriKind.Absolute, out var uri))
        {
            return null;
        }

        return uri;
    }
}
