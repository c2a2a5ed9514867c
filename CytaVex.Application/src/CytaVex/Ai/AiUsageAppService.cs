using CytaVex.Domain;
using Mapster;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Ai;

/// <summary>
/// Reading and upkeep of the <see cref="AiUsageLog"/>. The reads group rather than return rows. The purge removes
/// entries older than a given number of months.
/// </summary>
public class AiUsageAppService(IRepository<AiUsageLog, System.Guid> entries, IUnitOfWork unitOfWork) : IAiUsageAppService
{
    /// <summary>
    /// Buckets by year times 100 plus month, so March 2024 is 202403; labelled "03/2024" and sorted
    /// newest first by that number.
    /// </summary>
    public Task<List<AiUsageRowDto>> ByMonthAsync(DateTime? since = null)
    {
        return GroupAsync(since, entry => entry.Moment.Year * 100 + entry.Moment.Month, key => $"{key % 100:D2}/{key / 100:D4}",
            rows => rows.OrderByDescending(row => row.Item1));
    }

    public Task<List<AiUsageRowDto>> ByPurposeAsync(DateTime? since = null)
    {
        return GroupAsync(since, entry => entry.Purpose, key => key, rows => rows.OrderByDescending(row => row.Item2.Calls));
    }

    public Task<List<AiUsageRowDto>> ByUserAsync(DateTime? since = null)
    {
        // Entries without a user share one bucket labelled with a dash.
        return GroupAsync(since, entry => entry.UserId, key => key?.ToString() ?? "—", all => all.OrderByDescending(row => row.Item2.Calls));
    }

    public async Task<int> PurgeOlderThanAsync(int months = 24)
    {
        // The sign of months is ignored, so -6 and 6 both purge entries older than six months. The
        // limit is local time.
        DateTime limit = DateTime.Now.AddMonths(-Math.Abs(months));
        // Every matching entry is loaded and deleted one by one; nothing is removed until the
        // single save below.
        List<AiUsageLog> old = await entries.GetAll().Where(entry => entry.Moment < limit).ToListAsync();
        foreach (AiUsageLog entry in old)
            await entries.HardDeleteAsync(entry);
        await unitOfWork.SaveChangesAsync();
        return old.Count;
    }

    /// <summary>
    /// Groups the log by <paramref name="key"/> and folds each bucket into a row: how often the service was called,
    /// how often it failed, how many tokens it took, and how its suggestions were decided.
    /// </summary>
    private async Task<List<AiUsageRowDto>> GroupAsync<TKey>(DateTime? since, Func<AiUsageLog, TKey> key, Func<TKey, string> label, Func<IEnumerable<(TKey Key, AiUsageRowDto Row)>, IEnumerable<(TKey Key, AiUsageRowDto Row)>> order)
    {
        IQueryable<AiUsageLog> query = entries.GetAll().AsNoTracking();
        if (since != null)
        {
            DateTime from = since.Value;
            query = query.Where(entry => entry.Moment >= from);
        }
        // The whole filtered log is pulled into memory; grouping, counting and summing run there,
        // not in the database.
        List<AiUsageLog> all = await query.ToListAsync();

        IEnumerable<(TKey Key, AiUsageRowDto Row)> rows = all.GroupBy(key).Select(group =>
        {
            // The row names a user only when every entry in the bucket has the same one; grouping
            // by user always satisfies this.
            long? user = group.Select(entry => entry.UserId).Distinct().Count() == 1 ? group.First().UserId : null;
            return (group.Key, new AiUsageRowDto(
                label(group.Key),
                user,
                group.Count(),
                group.Count(entry => !entry.Succeeded),
                group.Sum(entry => entry.InputTokens),
                group.Sum(entry => entry.OutputTokens),
                group.Count(entry => entry.Decision == AiSuggestionDecision.Accepted),
                group.Count(entry => entry.Decision == AiSuggestionDecision.Discarded),
                group.Count(entry => entry.Decision == AiSuggestionDecision.Edited),
                group.Count(entry => entry.Decision == AiSuggestionDecision.Pending)));
        });
        // Ordering runs on the key and row pairs before the key is dropped, which lets the month
        // view sort by the numeric key rather than its label.
        return order(rows).Select(row => row.Row).ToList();
    }
}
