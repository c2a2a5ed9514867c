using System;
using System.Threading;

namespace CytaVex.Domain;

/// <summary>
/// The origin of the acts recorded in the current flow: null for the user, or the one set by
/// <see cref="Through"/> until its scope is disposed.
/// </summary>
public static class AuditOrigin
{
    private static readonly AsyncLocal<string> Ambient = new();

    public static string Current => Ambient.Value;

    public static IDisposable Through(string origin)
    {
        var previous = Ambient.Value;
        Ambient.Value = origin;
        return new Scope(previous);
    }

    private sealed class Scope(string previous) : IDisposable
    {
        public void Dispose() => Ambient.Value = previous;
    }
}
