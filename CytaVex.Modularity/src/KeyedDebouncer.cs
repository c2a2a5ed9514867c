namespace CytaVex.Modularity;

using System.Collections.Concurrent;

/// <summary>
/// A debouncer for work that is independent per key — one re-check per
/// apartment, per issuer, or per sender — and must NOT be served by a
/// shared timer.
///
/// A shared timer would mean activity on one key delays every other
/// key's re-check.
///
/// Registered as a singleton by the products so they can hand the same
/// instance to both the event subscriber and the screen that needs to
/// refresh.
/// </summary>
public sealed class KeyedDebouncer<TKey> : IDisposable where TKey : notnull
{
    private readonly TimeSpan _delay;
    private readonly ConcurrentDictionary<TKey, System.Threading.Timer> _timers;
    private readonly object _lock;

    public KeyedDebouncer(TimeSpan delay)
    {
        _delay = delay;
        _timers = new ConcurrentDictionary<TKey, System.Threading.Timer>();
        _lock = new object();
    }

    /// <summary>
    /// Schedules the action for this key; resets the timer if one is already
    /// pending for the key.
    /// </summary>
    public void Trigger(TKey key, Func<TKey, Task> action)
    {
        // One lock guards both rescheduling and the callback's own removal. A reset and a firing
        // timer therefore cannot interleave between the lookup and the swap.
        lock (_lock)
        {
            if (_timers.TryRemove(key, out var existing))
            {
                // Disposing cancels a pending fire. A callback already running still proceeds,
                // which the reference check in the callback handles.
                existing.Dispose();
            }

            // A per-key lambda has to read its own timer field — it is created
            // in the same statement it is stored into, so the local cannot be
            // captured before the assignment runs
            System.Threading.Timer? timer = null;
            // This is a one-shot timer: it is due after the delay with an infinite period, so each
            // trigger fires at most once.
            timer = new System.Threading.Timer(async _ =>
            {
                lock (_lock)
                {
                    // Only the timer currently registered for this key may
                    // clear it: one that fired before a reset swapped it out
                    // must not evict the one replacing it.
                    if (_timers.TryGetValue(key, out var registered)
                        && ReferenceEquals(registered, timer))
                    {
                        _timers.TryRemove(key, out var _);
                    }

                    timer?.Dispose();
                }

                // The action runs outside the lock, so a slow re-check never blocks triggers for
                // other keys.
                try
                {
                    await action(key).ConfigureAwait(false);
                }
                catch
                {
                    // Keep the app alive on timer callback failure. A failed
                    // re-check leaves the screen showing its last value,
                    // which is a minor display staleness, not a crash
                }
            }, null, _delay, Timeout.InfiniteTimeSpan);

            // Registration happens while the lock is still held. Even with a zero delay, the
            // callback waits on the same lock, so it cannot look before the timer is stored.
            _timers[key] = timer;
        }
    }

    public void Dispose()
    {
        // Callbacks that already passed their lock may still run their action after disposal.
        lock (_lock)
        {
            foreach (var timer in _timers.Values)
            {
                timer.Dispose();
            }

            _timers.Clear();
        }
    }
}
