/*
 * Checks that side panels showing wide tables open wide enough that none of the table's text is
 * wrapped, trimmed or overflowing. `OpenedAsync` catches the sliding content an opener raises. It
 * then hosts that content in a `SlidingFlyoutPanel` styled as the main window's side panel,
 * stretched when the content asks for it. `ShownAsync` waits for the matching text blocks to
 * render, and `Cut` judges each one from its text layout. Each test seeds a record, opens it from
 * its list page and asserts on the rendered table.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Behaviors;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Carriers;
using CytaVex.Chantier;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using CytaVex.Modules.Listings.ViewModels;
using CytaVex.Modules.Listings.Views;
using CytaVex.Modules.Purchases.ViewModels;
using CytaVex.Modules.Purchases.Views;
using CytaVex.Purchases;
using CytaVex.Suppliers;
using System.Reactive.Linq;

namespace CytaVex.Modules.Purchases.Tests;

/// <summary>Side panels holding wide tables open wide enough for them: no text of the table is cut.</summary>
public class WideSidePanelTests
{
    /// <summary>
    /// Every call returns a new per-call service, so each read goes to storage.
    /// </summary>
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    /// <summary>
    /// Six hex characters of a fresh GUID keep seeded names unique between runs.
    /// </summary>
    private static string Tag() => Guid.NewGuid().ToString("N")[..6];

    /// <summary>Runs the opener and shows what it opens in the window's side panel, stretched when it asks so, as the main window does.</summary>
    private static async Task<Window> OpenedAsync(Func<Task> open, Func<object, Control> view)
    {
        // `opened` stays null until the sliding content service raises its open event.
        SlidingContent opened = null;
        EventHandler<SlidingContent> seen = (_, content) => opened = content;
        // The handler is attached before the opener runs, so an event raised at once is not
        // missed.
        SlidingContentService.Instance.OpenSlidingContentEvent += seen;
        // The opener is not awaited, so the loop below can keep pumping the dispatcher while it
        // runs.
        _ = open();
        // Waits up to 200 × 25 ms, about 5 s, for the event.
        for (var i = 0; i < 200 && opened is null; i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(25); }
        // The handler is detached at once, so panels opened later are not caught here.
        SlidingContentService.Instance.OpenSlidingContentEvent -= seen;
        var panel = new SlidingFlyoutPanel { IsOpen = true, Content = view(opened.ContentVm) };
        // The `"SidePanel"` class is always added. `"Stretched"` is set or cleared from the
        // content's `IsHorizontallyStretched`, so the panel's width follows what the content asked
        // for.
        panel.Classes.Add("SidePanel");
        panel.Classes.Set("Stretched", opened.IsHorizontallyStretched);
        var window = new Window { Content = panel, Width = 1350, Height = 900 };
        window.Show();
        return window;
    }

    /// <summary>
    /// A text counts as cut if it wraps onto more than one line, if any line was collapsed by
    /// trimming, or if its laid-out width exceeds its bounds by more than half a pixel.
    /// </summary>
    private static bool Cut(TextBlock text) => text.TextLayout.TextLines.Count > 1
        || text.TextLayout.TextLines.Any(line => line.HasCollapsed) || text.TextLayout.WidthIncludingTrailingWhitespace > text.Bounds.Width + 0.5;

    /// <summary>
    /// Pumps the dispatcher for up to about 5 s until at least one effectively visible, non-empty
    /// text block matches `which`. It then asserts that the list is not empty and returns it.
    /// </summary>
    private static async Task<List<TextBlock>> ShownAsync(Window window, Func<TextBlock, bool> which)
    {
        List<TextBlock> shown = [];
        for (var i = 0; i < 200 && shown.Count == 0; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
            shown = window.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible && !string.IsNullOrEmpty(t.Text) && which(t)).ToList();
        }
        Assert.NotEmpty(shown);
        return shown;
    }

    // The works budget of a listing, on its record opened from the listings page
    [AvaloniaFact]
    public async Task The_listing_record_shows_the_works_budget_uncut()
    {
        await Session.MasterAsync();
        var listing = await Service<IListingAppService>().CreateAsync(new ListingDto { Name = "Villa Hydra " + Tag(), Kind = ListingKindType.Sale });
        // A works phase named "Rénovation de la façade" is attached to the listing, so the Works
        // tab has a budget row to draw.
        await Service<IConstructionAppService>().SavePhaseAsync(Guid.Empty, new CarrierRef("listing", listing.Id), "Rénovation de la façade", 1);
        var page = ApplicationServiceProvider.CreateInstance<ListingsPageViewModel>();
        // Searching by the unique name narrows the page. The loop waits until the listing's row
        // has loaded.
        page.SearchText = listing.Name;
        for (var i = 0; i < 200 && !page.Listings.Any(r => r.Dto.Id == listing.Id); i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(25); }

        // Selecting the row is what opens the listing record in the side panel. The view is built
        // around the view model that was raised.
        var window = await OpenedAsync(async () => page.SelectedListing = page.Listings.Single(r => r.Dto.Id == listing.Id),
            record => new ListingOverview { DataContext = record, ViewModel = (ListingOverviewViewModel)record });
        // The Works tab is found by its `TabLayout` key rather than by its header text.
        window.GetLogicalDescendants().OfType<TabItem>().Single(tab => TabLayout.GetKey(tab) == "Works").IsSelected = true;
        // The budget's header comes before its rows: the phase's row is waited for.
        await ShownAsync(window, t => t.Text == "Rénovation de la façade");
        // The budget's cells are the text blocks inside an eight-column grid, not inside a text
        // box, and under a `SiteWorksView`, matched by type name.
        var table = await ShownAsync(window, t => t.FindAncestorOfType<Grid>()?.ColumnDefinitions.Count == 8 && t.FindAncestorOfType<TextBox>() is null
            && t.GetVisualAncestors().Any(parent => parent.GetType().Name == "SiteWorksView"));
        Assert.DoesNotContain(table, Cut);
        Assert.Contains(table, t => t.Text == "Rénovation de la façade");
        window.Close();
    }

    // The price comparison of a request with two offers, opened from the requests page
    [AvaloniaFact]
    public async Task The_price_request_shows_its_comparison_uncut()
    {
        await Session.MasterAsync();
        async Task<Guid> SupplierAsync() => (await Service<ISupplierAppService>().CreateAsync(new Supplier
        {
            CompanyName = "Fournisseur " + Tag(), Email = "", Phone = "", Website = "", CompanyAddress = "", CompanyCity = "", TagIds = "",
        })).Id;
        var saved = await Service<IPriceRequestService>().SaveAsync(new PriceRequestDto
        {
            Subject = "Carrelage " + Tag(),
            Lines = [new PriceRequestLineDto { Designation = "Grès cérame 60x60", Quantity = 450, Unit = "m2" }],
            Offers = [new PriceRequestOfferDto { SupplierId = await SupplierAsync() }, new PriceRequestOfferDto { SupplierId = await SupplierAsync() }],
        });
        var list = ApplicationServiceProvider.CreateInstance<PriceRequestsViewModel>();
        await Session.LoadedAsync(list);
        // `editor` is captured while the view is built, so the test can drive the same view model
        // the panel shows.
        AddEditPriceRequestViewModel editor = null;
        var window = await OpenedAsync(async () => await list.OpenCommand.Execute(list.Rows.Single(r => r.Id == saved.Id)),
            vm => new AddEditPriceRequestView { DataContext = editor = (AddEditPriceRequestViewModel)vm, ViewModel = (AddEditPriceRequestViewModel)vm });
        await Session.LoadedAsync(editor);
        // Both offers are received and priced on the single line: 4,500 for the first and 4,750
        // for the second.
        for (var i = 0; i < 2; i++)
            (editor.Offers[i].IsReceived, editor.Offers[i].Prices[0].UnitPrice) = (true, 4_500m + i * 250m);
        await editor.SaveCommand.Execute();

        // The comparison is the only `DataGrid` in the panel.
        var grid = window.GetVisualDescendants().OfType<DataGrid>().Single();
        var table = await ShownAsync(window, t => t.FindAncestorOfType<DataGrid>() == grid && t.FindAncestorOfType<DataGridRow>() is not null);
        // Exactly two data rows must be visible in the comparison.
        Assert.Equal(2, grid.GetVisualDescendants().OfType<DataGridRow>().Count(r => r.IsEffectivelyVisible));
        Assert.DoesNotContain(table, Cut);
        // The columns' actual widths must add up to no more than the grid's width, so no column
        // runs past the grid.
        Assert.True(grid.Columns.Sum(c => c.ActualWidth) <= grid.Bounds.Width);
        window.Close();
    }
}
