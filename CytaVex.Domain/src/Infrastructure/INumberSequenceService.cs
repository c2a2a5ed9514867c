using System.Threading.Tasks;

namespace CytaVex.Infrastructure;

/// <summary>
/// Yearly-resettable, gap-free (never reused) sequential reference numbers.
/// </summary>
public interface INumberSequenceService
{
    /// <summary>
    /// Returns the next reference for <paramref name="key"/> in
    /// <paramref name="year"/>, e.g. "Q-2026-0014". The year defaults to the
    /// server's current local year.
    /// </summary>
    Task<string> NextAsync(string key, int? year = null);
}
