using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Services.Data;

namespace CytaVex.Apps.MVVM.Tests.Core;

/// <summary>The sliding panel host's two levels, opened and closed from the dispatcher's jobs as the screens do.</summary>
public class SlidingContentServiceTests
{
    sealed class Apartment;
    sealed class Local;

    static async Task Settle()
    {
        for (var i = 0; i < 10; i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(10); }
    }

    // A panel that replaces one opened from a job of another priority (a search result clicked while a lot
    // is open, as the advanced search does) closes, and its opener gets its result
    [AvaloniaFact]
    public async Task A_panel_that_replaces_the_open_one_closes_and_hands_back_its_result()
    {
        var panels = SlidingContentService.Instance;
        Task<object> first = null, second = null;
        Dispatcher.UIThread.Post(() => first = panels.OpenSlidingContentAsync<object>(new Apartment(), true), DispatcherPriority.Background);
        await Settle();
        Dispatcher.UIThread.Post(() => second = panels.OpenSlidingContentAsync<object>(new Local(), true), DispatcherPriority.Input);
        await Settle();
        Assert.True(first.IsCompleted);

        Dispatcher.UIThread.Post(() => panels.CloseSlidingContent<object>("saved"), DispatcherPriority.Input);
        await Settle();

        Assert.True(second.IsCompleted);
        Assert.Equal("saved", await second);
    }
}
