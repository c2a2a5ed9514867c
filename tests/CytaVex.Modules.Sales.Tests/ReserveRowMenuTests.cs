using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.Tests;
using CytaVex.Modules.Sav.ViewModels;
using CytaVex.Modules.Sav.Views;
using CytaVex.Sav;

namespace CytaVex.Modules.Sales.Tests;

/// <summary>Issue 53: the reserves page's row ⋮ offers the photo and the order only where they exist.</summary>
public class ReserveRowMenuTests
{
    [AvaloniaFact]
    public async Task A_reserve_without_photo_or_order_hides_their_items()
    {
        await SignedIn.MasterAsync();
        var saved = await ApplicationServiceProvider.CreatePerCallService<IReserveAppService>().SaveAsync(new SaveReserveDto
        {
            PropertyId = Guid.NewGuid(), PropertyLabel = "A1", Location = "Cuisine", Description = "Robinet qui fuit", Severity = ReserveSeverity.Minor
        });
        var page = ApplicationServiceProvider.CreateInstance<ReservesViewModel>();
        var window = new Window { Content = new ReservesPage { DataContext = page, ViewModel = page }, Width = 1400, Height = 900 };
        window.Show();
        page.Search = saved.Number;
        RowActions menu = null;
        for (var i = 0; i < 200 && menu is null; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
            menu = window.GetVisualDescendants().OfType<RowActions>().FirstOrDefault(r => r.DataContext is ReserveRow row && row.Dto.Id == saved.Id);
        }
        var shown = ((Panel)menu!.Actions).Children.OfType<ToolbarAction>().Where(a => a.IsVisible).Select(a => a.Text).ToList();
        Assert.Contains(LanguageLocalizer.Instance["ReserveDetailAction"], shown);
        foreach (var key in new[] { "ReservePhotoOpen", "ReserveReassignAction", "ReserveOrderAction" })
            Assert.DoesNotContain(LanguageLocalizer.Instance[key], shown);
        window.Close();
    }
}
