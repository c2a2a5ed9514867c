using System.Reactive.Linq;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.Tests;
using CytaVex.Carriers;
using CytaVex.Chantier;
using CytaVex.Modules.Chantier.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Modules.Chantier.Tests;

/// <summary>The time sheet's week lock, toggled from the page's view model.</summary>
public class TimeSheetRelockTests
{
    // A week locked, unlocked and locked again is locked
    [AvaloniaFact]
    public async Task A_week_locked_unlocked_and_locked_again_is_locked()
    {
        await SignedIn.MasterAsync();
        var construction = ApplicationServiceProvider.CreatePerCallService<IConstructionAppService>();
        var site = new CarrierRef("site", (await construction.OpenSiteAsync("Chantier Relock " + Guid.NewGuid().ToString("N")[..4])).Id);
        await construction.SavePhaseAsync(Guid.Empty, site, "Gros œuvre", 1);
        var sheet = (TimeSheetViewModel)ActivatorUtilities.CreateInstance(ApplicationServiceProvider.CreateScope().ServiceProvider, typeof(TimeSheetViewModel));
        async Task Until(Func<bool> done) { for (var i = 0; i < 200 && !done(); i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(25); } }
        // The week moves once the site's load is in (a load still running sets the week it read).
        await Until(() => sheet.IsLoaded && sheet.WeekText != string.Empty);
        var ours = sheet.Sites.Single(s => s.Carrier == site);
        if (sheet.SelectedSite != ours)
        {
            sheet.WeekText = string.Empty;
            sheet.SelectedSite = ours;
            await Until(() => sheet.WeekText != string.Empty);
        }
        await sheet.PreviousWeekCommand.Execute();

        await sheet.ToggleLockCommand.Execute();
        await sheet.ToggleLockCommand.Execute();
        await sheet.ToggleLockCommand.Execute();
        try
        {
            Assert.True(sheet.IsLocked);
            Assert.True((await ApplicationServiceProvider.CreatePerCallService<ITimeSheetService>().GetWeekAsync(site, sheet.WeekStart)).IsLocked);
        }
        finally
        {
            // The lock holds for every site of the company: the other time sheet tests find the week open.
            if (sheet.IsLocked) await sheet.ToggleLockCommand.Execute();
        }
    }
}
