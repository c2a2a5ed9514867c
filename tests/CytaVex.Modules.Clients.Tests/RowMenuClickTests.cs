/*
 * Clicks an item of a row's ⋮ menu with the pointer, on a page shown in a headless window, and
 * returns the view model of the sliding panel the click opened. It runs this for the client list
 * and the cash register. Click comes from PointerInput, and RecordAsync and NewProjectAsync come
 * from CashierJobTests.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.Module.Clients.ViewModels;
using CytaVex.Apps.Module.Clients.Views;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Cashiers;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Modules.Cashier.ViewModels;
using CytaVex.Modules.Cashier.Views;
using static CytaVex.Modules.Clients.Tests.CashierJobTests;
using static CytaVex.Modules.Clients.Tests.ClientJobTests;
using static CytaVex.Apps.Tests.PointerInput;

namespace CytaVex.Modules.Clients.Tests;

/// <summary>An item of a row's ⋮ menu, clicked with the pointer, runs its command.</summary>
public class RowMenuClickTests
{
    /// <summary>Opens the first row's ⋮ menu and clicks its item of that text; returns the panel the click opened.</summary>
    private static async Task<object> ClickRowMenuItemAsync(UserControl page, string textKey)
    {
        var window = new Window { Content = page, Width = 1400, Height = 900 };
        window.Show();
        object shown = null;
        // Catches the opened panel's view model from the sliding-content event.
        EventHandler<SlidingContent> seen = (_, content) => shown = content.ContentVm;
        SlidingContentService.Instance.OpenSlidingContentEvent += seen;
        try
        {
            // The page may draw its rows again as it loads: the menu is clicked until one opens.
            ToolbarAction item = null;
            await Until(() =>
            {
                // Only the first visible RowActions is used, which is the first row's menu.
                var menu = window.GetVisualDescendants().OfType<RowActions>().FirstOrDefault(r => r.IsEffectivelyVisible);
                if (menu is null) return false;
                // The menu button is clicked only while its flyout is closed, so a menu that is
                // already open is not toggled shut.
                if (menu.GetVisualDescendants().OfType<Button>().First().Flyout is not { IsOpen: true }) Click(window, menu);
                item = menu.Actions.GetVisualDescendants().OfType<ToolbarAction>()
                    .FirstOrDefault(a => a.Text == LanguageLocalizer.Instance[textKey] && a.IsEffectivelyVisible);
                // The wait ends only when the matching item has been laid out with a positive
                // width.
                return item is { Bounds.Width: > 0 };
            });
            // The click goes to the item's own visual root, which may be a different top level
            // from the window.
            Click((TopLevel)item.GetVisualRoot(), item);
            await Until(() => shown != null);
            return shown;
        }
        finally
        {
            SlidingContentService.Instance.OpenSlidingContentEvent -= seen;
            // The panel is closed again, so the tests after this one open theirs.
            if (shown != null) SlidingContentService.Instance.CloseSlidingContent<object>(null);
            window.Close();
        }
    }

    [AvaloniaFact]
    public async Task The_client_rows_edit_item_opens_the_edit_panel()
    {
        await MasterAsync();
        await ApplicationServiceProvider.CreatePerCallService<IClientAppService>().CreateAsync(new CreateClientDto
        {
            FirstName = "Lina", LastName = "ROWMENU", Phone = "0551" + Random.Shared.Next(100000, 999999),
        });
        var list = await Loaded(ApplicationServiceProvider.CreateInstance<ClientListViewModel>());

        // The edit panel must be an AddClientViewModel holding the first row's client.
        var panel = Assert.IsType<AddClientViewModel>(await ClickRowMenuItemAsync(new ClientListPage { DataContext = list }, "Edit"));
        Assert.Equal(list.ClientList[0].Dto.Id, panel.Client.Id);
    }

    [AvaloniaFact]
    public async Task The_cash_register_rows_edit_item_opens_the_movement()
    {
        await MasterAsync();
        var tag = "MENU-" + Guid.NewGuid().ToString("N")[..6];
        // A 75 incoming movement with a unique tag, then a search on that tag, leaves one register
        // row.
        await RecordAsync(TransactionType.In, 75m, (await NewProjectAsync()).Id, tag);
        var register = await Loaded(ApplicationServiceProvider.CreateInstance<CashierViewModel>());
        register.SearchText = tag;
        await Until(() => register.CashierList?.Count == 1);

        var panel = Assert.IsType<AddCashierViewModel>(await ClickRowMenuItemAsync(new CashierPage { DataContext = register }, "Edit"));
        // The panel takes the movement once it has loaded.
        await Until(() => panel.CashierLocal?.Comment == tag);
    }
}
