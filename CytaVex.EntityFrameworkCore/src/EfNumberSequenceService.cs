using Microsoft.EntityFrameworkCore;
using CytaVex.Domain;
using CytaVex.Infrastructure;

namespace CytaVex.EntityFrameworkCore;

/// <summary>
/// INumberSequenceService over EF Core: next(key[, year]) returns the next number of the
/// sequence for that key and year (the current local year when none is given).
/// </summary>
public sealed class EfNumberSequenceService : INumberSequenceService
{
    private readonly PlatformDbContext _context;

    public EfNumberSequenceService(PlatformDbContext context) => _context = context;

    public async Task<string> NextAsync(string key, int? year = null)
    {
        // The year comes from the server's local clock, so around New Year it follows the server
        // time zone, not UTC.
        var localYear = year ?? DateTime.UtcNow.ToLocalTime().Year;

        // Only the counter row not tied to a document counts. SingleOrDefaultAsync throws if
        // several rows match for the same key and year.
        var tracked = await _context.NumberSequences
            .Where(s => s.Key == key && s.YearStamp == localYear && s.DocumentId == null)
            .SingleOrDefaultAsync();
        if (tracked is null)
        {
            tracked = NumberSequence.GetNextYearlyNumber(key, localYear);
            _context.NumberSequences.Add(tracked);
            // The new counter row is saved before the first increment is taken from it.
            await _context.SaveChangesAsync();
        }
        return tracked.IncrementAndGet();
    }
}
