/*
 * Checks ModuleEventBus dispatch. Handlers are keyed by the exact type given to Publish, so a
 * derived event reaches base-type subscribers only when it is published as the base type.
 * Disposing the subscription stops delivery.
 */
using CytaVex.Modularity;

namespace CytaVex.Modularity.Tests;

public sealed class ModuleEventBusTests
{
    private record BaseEvent(string Text);
    private sealed record DerivedEvent(string Text) : BaseEvent(Text);

    [Fact]
    public void AnEventReachesTheSubscribersOfItsExactTypeUntilTheyUnsubscribe()
    {
        var bus = new ModuleEventBus();
        var seen = new List<string>();
        var subscription = bus.Subscribe<BaseEvent>(e => seen.Add("base " + e.Text));
        bus.Subscribe<DerivedEvent>(e => seen.Add("derived " + e.Text));

        bus.Publish(new BaseEvent("one"));
        bus.Publish(new DerivedEvent("two"));
        bus.Publish<BaseEvent>(new DerivedEvent("three"));
        subscription.Dispose();
        bus.Publish(new BaseEvent("four"));

        Assert.Equal(["base one", "derived two", "base three"], seen);
    }

    [Fact]
    public void HandlersMayChangeTheListDuringPublishAndAFailingHandlerReachesThePublisher()
    {
        var bus = new ModuleEventBus();
        var seen = new List<string>();
        // This handler subscribes another handler during Publish. The new handler does not receive
        // the event already in flight.
        bus.Subscribe<string>(e => { seen.Add("first " + e); bus.Subscribe<string>(x => seen.Add("late " + x)); });
        bus.Publish("a");
        Assert.Equal(["first a"], seen);

        bus.Subscribe<int>(_ => throw new InvalidOperationException("handler failed"));
        bus.Subscribe<int>(_ => seen.Add("never"));
        // The throwing handler's exception leaves Publish and ends the dispatch, so the handler
        // after it never runs.
        Assert.Throws<InvalidOperationException>(() => bus.Publish(1));
        Assert.DoesNotContain("never", seen);
    }
}
