using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Cashiers;
using CytaVex.Modules.Cashier.ViewModels;
using CytaVex.Modules.Cashier.Views;
using static CytaVex.Modules.Clients.Tests.CashierJobTests;
using static CytaVex.Modules.Clients.Tests.ClientJobTests;

namespace CytaVex.Modules.Clients.Tests;

public class CashierRemovedRowTests
{
    // Issue 55 (CA3): a removed movement's row is struck through, the line telling of the removal
    [AvaloniaFact]
    public async Task A_removed_movement_is_drawn_struck_through()
    {
        await MasterAsync();
        var tag = "CAR-" + Guid.NewGuid().ToString("N")[..6];
        await RecordAsync(TransactionType.In, 120m, (await NewProjectAsync()).Id, tag);
        await ApplicationServiceProvider.CreatePerCallService<ICashierAppService>().DeleteAsync(Assert.Single(await MovementsAsync(tag)).Id);
        var list = await Loaded(ApplicationServiceProvider.CreateInstance<CashierViewModel>());
        list.SearchText = tag;
        await list.FilterCashierVm.FilterButtonCommand.Execute(null!);
        var window = new Window { Content = new CashierPage { DataContext = list }, Width = 1200, Height = 800 };
        window.Show();
        Dispatcher.UIThread.RunJobs();

        var row = Assert.Single(window.GetVisualDescendants().OfType<DataGridRow>(), r => r.IsVisible);
        Assert.Contains(row.GetVisualDescendants().OfType<Border>(), line => line.IsVisible && line.Height == 1 && ToolTip.GetTip(line) is string { Length: > 0 });
        // The removal's month is written in the user's language ("décembre" in French).
        Assert.Contains(row.GetVisualDescendants().OfType<Border>(), line => ToolTip.GetTip(line) is string tip && tip.Contains(DateTime.Now.ToString("MMMM", LanguageLocalizer.Instance.Culture)));
        window.Close();
    }
}
