using Avalonia.Threading;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.Tests;
using CytaVex.Apps.ViewModels.Home;

namespace CytaVex.Modules.Purchases.Tests;

/// <summary>The signed-in master page, and the wait for a screen's own load.</summary>
internal static class Session
{
    public static Task<MasterPageViewModel> MasterAsync() => SignedIn.MasterAsync();

    /// <summary>Lets the load that the view model schedules for itself run, and waits for its end.</summary>
    public static async Task LoadedAsync(LazyLoadedViewModelBase viewModel)
    {
        for (var i = 0; i < 200; i++)
        {
            Dispatcher.UIThread.RunJobs();
            if (viewModel.IsLoaded && i > 0)
                return;
            await Task.Delay(25);
        }
        Assert.True(viewModel.IsLoaded);
    }

    /// <summary>Runs <paramref name="start"/> and hands over the sliding panel it opens (null if none) with the run itself.</summary>
    public static async Task<(object Panel, Task Opening)> PanelAsync(Func<Task> start)
    {
        object shown = null;
        EventHandler<SlidingContent> seen = (_, content) => shown = content.ContentVm;
        SlidingContentService.Instance.OpenSlidingContentEvent += seen;
        try
        {
            var opening = start();
            for (var i = 0; i < 200 && shown is null && !opening.IsCompleted; i++)
            {
                Dispatcher.UIThread.RunJobs();
                await Task.Delay(25);
            }
            return (shown, opening);
        }
        finally
        {
            SlidingContentService.Instance.OpenSlidingContentEvent -= seen;
        }
    }
}
