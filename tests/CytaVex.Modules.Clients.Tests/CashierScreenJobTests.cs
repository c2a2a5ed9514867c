using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Modules.Cashier.ViewModels;
using CytaVex.Modules.Cashier.Views;
using static CytaVex.Modules.Clients.Tests.CashierJobTests;
using static CytaVex.Modules.Clients.Tests.ClientJobTests;
using static CytaVex.Apps.Tests.PointerInput;

namespace CytaVex.Modules.Clients.Tests;

/// <summary>The cash register as a user meets it: a new movement's form and the register's grid.</summary>
public class CashierScreenJobTests
{
    // A new movement, whose date the user leaves as the form opens it, is dated today
    [AvaloniaFact]
    public async Task A_new_movement_is_dated_today()
    {
        await MasterAsync();
        var tag = "CAD-" + Guid.NewGuid().ToString("N")[..6];
        await RecordAsync(TransactionType.In, 250m, (await NewProjectAsync()).Id, tag);

        Assert.Equal(DateTime.Today, Assert.Single(await MovementsAsync(tag)).Date.Date);
    }

    // The register's grid draws its movements' rows
    [AvaloniaFact]
    public async Task The_register_draws_its_rows()
    {
        await MasterAsync();
        await ApplicationServiceProvider.CreatePerCallService<ICashierAppService>().CreateAsync(new CreateCashierDto
        {
            TransactionType = TransactionType.In, CashierType = CashierType.Cash, Amount = 90m, Date = DateTime.Today, Comment = "Timbres",
        });
        var window = Shown(await Loaded(ApplicationServiceProvider.CreateInstance<CashierViewModel>()));

        var rows = window.GetVisualDescendants().OfType<DataGridRow>().ToList();
        Assert.NotEmpty(rows);
        Assert.All(rows, row => Assert.True(row.Bounds.Height > 0));
        window.Close();
    }

    // A removed movement's row is struck through, the row telling of the removal
    [AvaloniaFact]
    public async Task A_removed_movement_is_drawn_struck_through()
    {
        var window = await RemovedMovementShownAsync();

        var row = Assert.Single(window.GetVisualDescendants().OfType<DataGridRow>(), r => r.IsVisible);
        Assert.Contains(row.GetVisualDescendants().OfType<Border>(), line => line.IsVisible && line.Height == 1);
        // The row tells of the removal, its month written in the user's language ("décembre" in French).
        Assert.Contains(row.GetVisualDescendants().OfType<Control>(), part => ToolTip.GetTip(part) is string tip && tip.Contains(DateTime.Now.ToString("MMMM", LanguageLocalizer.Instance.Culture)));
        window.Close();
    }

    // A press at a removed row's ⋮ goes through the line drawn over the row and opens the menu
    [AvaloniaFact]
    public async Task A_removed_rows_menu_opens_at_its_centre()
    {
        var window = await RemovedMovementShownAsync();

        // The rows are drawn again when the removal's news comes back: the ⋮ is pressed until its menu opens.
        await Until(() =>
        {
            var menu = window.GetVisualDescendants().OfType<RowActions>().FirstOrDefault(r => r.IsEffectivelyVisible)?.GetVisualDescendants().OfType<Button>().First();
            if (menu is { Flyout.IsOpen: false }) Click(window, menu);
            return menu is { Flyout.IsOpen: true };
        });
        window.Close();
    }

    /// <summary>A movement recorded then removed, the register's page showing only it.</summary>
    private static async Task<Window> RemovedMovementShownAsync()
    {
        await MasterAsync();
        var tag = "CAR-" + Guid.NewGuid().ToString("N")[..6];
        await RecordAsync(TransactionType.In, 120m, (await NewProjectAsync()).Id, tag);
        await ApplicationServiceProvider.CreatePerCallService<ICashierAppService>().DeleteAsync(Assert.Single(await MovementsAsync(tag)).Id);
        var list = await Loaded(ApplicationServiceProvider.CreateInstance<CashierViewModel>());
        list.SearchText = tag;
        await list.FilterCashierVm.FilterButtonCommand.Execute(null!);
        return Shown(list);
    }

    /// <summary>The register's page in a window, shown and laid out.</summary>
    private static Window Shown(CashierViewModel list)
    {
        var window = new Window { Content = new CashierPage { DataContext = list }, Width = 1200, Height = 800 };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return window;
    }
}
