/*
 * Stores, for each signed-in user, which shell notifications that user has dismissed, one row per
 * string key. A read takes the keys currently shown, deletes the user's dismissals for any other
 * key, and returns the ones that still match. The mark methods add a row only for keys the user
 * has not dismissed yet. Without a current user, every method returns an empty result or does
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using CytaVex.Domain;
namespace CytaVex.Notifications;

public class ShellNotificationReadService : IShellNotificationReadService
{
    private readonly IRepository<ShellNotificationRead, Guid> _reads;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ICurrentUser _currentUser;

    public ShellNotificationReadService(IRepository<ShellNotificationRead, Guid> reads, IUnitOfWork unitOfWork, ICurrentUser currentUser)
    {
        _reads = reads;
        _unitOfWork = unitOfWork;
        _currentUser = currentUser;
    }

    public async Task<HashSet<string>> GetReadAsync(IReadOnlyCollection<string> currentKeys)
    {
        if (_currentUser.UserId is not { } userId) return new HashSet<string>();

        var mine = await _reads.GetAll().Where(read => read.UserId == userId).ToListAsync();

        // Prune dismissals whose notification is no longer current, so one that comes back
        // can announce itself again rather than staying dismissed forever.
        var stale = mine.Where(read => !currentKeys.Contains(read.Key)).ToList();
        if (stale.Count > 0)
        {
            // Deletions are queued one at a time and written with a single save.
            foreach (var read in stale) await _reads.DeleteAsync(read.Id);
            await _unitOfWork.SaveChangesAsync();
        }

        // The returned set compares keys ordinally, so "Alert" and "alert" are different keys.
        return mine.Where(read => currentKeys.Contains(read.Key)).Select(read => read.Key).ToHashSet(StringComparer.Ordinal);
    }

    public async Task MarkReadAsync(string key)
    {
        if (string.IsNullOrWhiteSpace(key) || _currentUser.UserId is not { } userId) return;
        // If the user has already dismissed this key, no duplicate row is added.
        if (await _reads.GetAll().AnyAsync(read => read.UserId == userId && read.Key == key)) return;

        await _reads.InsertAsync(new ShellNotificationRead { Id = Guid.NewGuid(), UserId = userId, Key = key, ReadAt = DateTime.Now });
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task MarkAllReadAsync(IReadOnlyCollection<string> keys)
    {
        if (_currentUser.UserId is not { } userId) return;

        // Blank keys are dropped and duplicates merged, so ["a", "a", " ", "b"] with "b" already
        // read inserts only "a".
        var wanted = keys.Where(key => !string.IsNullOrWhiteSpace(key)).Distinct().ToList();
        if (wanted.Count == 0) return;

        var already = await _reads.GetAll().Where(read => read.UserId == userId).Select(read => read.Key).ToListAsync();
        foreach (var key in wanted.Except(already))
        {
            await _reads.InsertAsync(new ShellNotificationRead { Id = Guid.NewGuid(), UserId = userId, Key = key, ReadAt = DateTime.Now });
        }
        // The save runs even when every key was already read and nothing was inserted.
        await _unitOfWork.SaveChangesAsync();
    }
}
