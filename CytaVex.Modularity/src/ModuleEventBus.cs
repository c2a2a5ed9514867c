/*
 * In-process publish/subscribe keyed by the static event type: each type's handlers live in a
 * shared list, Publish invokes a copy of it, and disposing the returned Subscription removes the
 * handler.
 */
using System.Collections.Concurrent;

namespace CytaVex.Modularity;

public sealed class ModuleEventBus : IModuleEventBus
{
    private readonly ConcurrentDictionary<Type, List<Delegate>> _handlers = new();

    public void Publish<TEvent>(TEvent evt)
    {
        if (!_handlers.TryGetValue(typeof(TEvent), out var handlers))
            return;

        // Copying under the lock lets handlers subscribe or unsubscribe while a publish is
        // running, because the loop never enumerates the live list.
        Delegate[] snapshot;
        lock (handlers)
            snapshot = handlers.ToArray();

        foreach (var handler in snapshot)
            ((Action<TEvent>)handler)(evt);
    }

    public IDisposable Subscribe<TEvent>(Action<TEvent> handler)
    {
        var handlers = _handlers.GetOrAdd(typeof(TEvent), static _ => []);
        lock (handlers)
            handlers.Add(handler);

        return new Subscription(handlers, handler);
    }

    private sealed class Subscription(List<Delegate> handlers, Delegate handler) : IDisposable
    {
        public void Dispose()
        {
            lock (handlers)
                handlers.Remove(handler);
        }
    }
}
