using Avalonia.Threading;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.Tests;
using CytaVex.Apps.ViewModels.Home;

namespace CytaVex.Modules.Purchases.Tests;

/// <summary>
/// The signed-in master page. Modules' start hooks run on the shared database context right after
/// the start; a sign-in that meets one of them is tried again.
/// </summary>
internal static class Session
{
    public static async Task<MasterPageViewModel> MasterAsync()
    {
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                return await SignedIn.MasterAsync();
            }
            catch (InvalidOperationException) when (attempt < 10)
            {
                await Task.Delay(1000);
            }
        }
    }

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
}
