/*
 * End-to-end tests for the listings, rentals and purchases modules. Each one seeds data through
 * per-call application services, builds the view model under test and, where a rendered control
 * must be checked, shows its view in a headless window. Shared helpers create a short-term listing
 * with a guest, create a supplier, and poll the dispatcher until a condition holds. Each test
 * signs in through `Session.MasterAsync` first. Each uses tag-suffixed names, so rows from earlier
 * runs do not collide with its own.
 */
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Carriers;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using CytaVex.Modules.Listings.Models;
using CytaVex.Modules.Listings.ViewModels;
using CytaVex.Modules.Listings.Views;
using CytaVex.Modules.Purchases.ViewModels;
using CytaVex.Modules.Purchases.Views;
using CytaVex.Modules.Rentals.ViewModels;
using CytaVex.Modules.Rentals.Views;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using CytaVex.Purchases;
using CytaVex.Rentals;
using CytaVex.Suppliers;

namespace CytaVex.Modules.Purchases.Tests;

/// <summary>Nightly stays and their dashboard, room photos up to publication, the bookings and rents
/// grids, and the purchases follow-up of a reopened request or a partly received order.</summary>
public class StaysPhotosOrdersTests
{
    /// <summary>
    /// Every call returns a new per-call service, so each read goes to storage and not to a cached
    /// instance.
    /// </summary>
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    /// <summary>
    /// Polls up to 200 times, 25 ms apart (about 5 s), running dispatcher jobs each round. It
    /// returns quietly on timeout, so the caller's next assertion is what reports the failure.
    /// </summary>
    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
    }

    /// <summary>
    /// Creates a short-term listing priced at 8000 per day and a client, both with the same
    /// six-character tag. Email, address and birthplace are given as empty strings rather than left
    /// unset.
    /// </summary>
    private static async Task<(ListingDto Listing, GetClientDto Guest)> ShortTermAsync()
    {
        var tag = Guid.NewGuid().ToString("N")[..6];
        var listing = await Service<IListingAppService>().CreateAsync(new ListingDto { Name = "Studio Tipaza " + tag, Kind = ListingKindType.ShortTerm, RentByDayPrice = 8000m });
        var client = await Service<IClientAppService>().CreateAsync(new CreateClientDto
        {
            FirstName = "Amel", LastName = "Saadi " + tag, Phone = "0550" + tag[..4], Email = "", Address = "", BirthPlace = ""
        });
        // The guest is returned as a `GetClientDto` built here from the created id and names,
        // which is the type the booking editor's `SelectedClient` receives.
        return (listing, new GetClientDto { Id = client.Id, FirstName = "Amel", LastName = "Saadi " + tag });
    }

    /// <summary>
    /// Creates a supplier with a tag-unique company name and empty contact fields, and returns only
    /// its id.
    /// </summary>
    private static async Task<Guid> SupplierAsync() => (await Service<ISupplierAppService>().CreateAsync(new Supplier
    {
        CompanyName = "Fournisseur " + Guid.NewGuid().ToString("N")[..6], Email = "", Phone = "", Website = "", CompanyAddress = "", CompanyCity = "", TagIds = "",
    })).Id;

    // A stay booked from the editor on a short-term listing is confirmed, checked in and out from
    // the bookings page, whose empty state stays hidden over its rows; a stay over it is refused, and
    // the same editor then saves other dates
    [AvaloniaFact]
    public async Task A_nightly_stay_is_booked_and_walked_to_check_out_and_an_overlap_is_refused()
    {
        await Session.MasterAsync();
        var (listing, guest) = await ShortTermAsync();
        // Each call builds a fresh booking editor, picks the seeded listing and guest, books three
        // nights from `checkIn` and saves. The editor is returned so its `EditorError` can be
        // read.
        async Task<AddEditBookingViewModel> EditorAsync(DateTime checkIn)
        {
            var editor = ApplicationServiceProvider.CreateInstance<AddEditBookingViewModel>(new BookingEditorContext(null));
            await Session.LoadedAsync(editor);
            editor.SelectedListing = editor.Listings.Single(l => l.Id == listing.Id);
            editor.SelectedClient = guest;
            (editor.CheckIn, editor.CheckOut) = (checkIn, checkIn.AddDays(3));
            await editor.SaveCommand.Execute();
            return editor;
        }
        // An empty `EditorError` is what marks a save that went through.
        Assert.Equal(string.Empty, (await EditorAsync(DateTime.Today)).EditorError);

        var bookings = ApplicationServiceProvider.CreateInstance<BookingsViewModel>();
        var window = new Window { Content = new BookingsPage { DataContext = bookings, ViewModel = bookings }, Width = 1200, Height = 800 };
        window.Show();
        await Session.LoadedAsync(bookings);
        // The row is looked up afresh on each call, so each assertion reads the current row for
        // the listing. `Assert.Single` also checks that the listing has exactly one booking row.
        BookingRow Stay() => Assert.Single(bookings.Bookings, b => b.Dto.ListingId == listing.Id);
        // Each `NextStepCommand` moves the stay one step along. The expected statuses are listed
        // in the order the steps must occur: Confirmed, then CheckedIn, then CheckedOut.
        foreach (var status in new[] { ListingBookingStatus.Confirmed, ListingBookingStatus.CheckedIn, ListingBookingStatus.CheckedOut })
        {
            await bookings.NextStepCommand.Execute(Stay());
            Assert.Equal(status, Stay().Dto.Status);
        }
        Dispatcher.UIThread.RunJobs();
        // With a row on the page, the single `EmptyState` control must be hidden.
        Assert.False(window.GetVisualDescendants().OfType<EmptyState>().Single().IsVisible);
        window.Close();

        // A stay from today + 1 to today + 4 intersects the first stay, which runs from today to
        // today + 3, so the save must be refused with the localized overlap message.
        var overlapping = await EditorAsync(DateTime.Today.AddDays(1));
        Assert.Equal(Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["BookingOverlaps"], overlapping.EditorError);
        (overlapping.CheckIn, overlapping.CheckOut) = (DateTime.Today.AddDays(5), DateTime.Today.AddDays(7));
        await overlapping.SaveCommand.Execute();
        Assert.Equal(string.Empty, overlapping.EditorError);
    }

    // The nightly dashboard opens from the menu and counts a cancelled stay as cancelled, not as a stay
    [AvaloniaFact]
    public async Task The_nightly_dashboard_opens_from_the_menu_and_counts_cancelled_stays_apart()
    {
        var master = await Session.MasterAsync();
        var (listing, guest) = await ShortTermAsync();
        var stays = Service<IListingBookingAppService>();
        // The kept stay runs two nights from today. The dropped one, from today + 3 to today + 4,
        // is saved and then cancelled with a reason.
        var kept = new SaveListingBookingDto { ListingId = listing.Id, ClientId = guest.Id, CheckIn = DateTime.Today, CheckOut = DateTime.Today.AddDays(2) };
        await stays.SaveAsync(kept);
        var dropped = await stays.SaveAsync(new SaveListingBookingDto { ListingId = listing.Id, ClientId = guest.Id, CheckIn = DateTime.Today.AddDays(3), CheckOut = DateTime.Today.AddDays(4) });
        await stays.CancelAsync(dropped.Id, "Empêchement");

        await master.NavigateToPageAsync(typeof(NightlyDashboardViewModel));
        // The newest entry on the router's navigation stack is the page just navigated to.
        var dashboard = Assert.IsType<NightlyDashboardViewModel>(master.Router.NavigationStack[^1]);
        await Session.LoadedAsync(dashboard);
        // The dashboard rows fill in after loading, so the test waits until the listing's row
        // appears.
        await Until(() => dashboard.Rows.Any(r => r.ListingId == listing.Id));
        var row = Assert.Single(dashboard.Rows, r => r.ListingId == listing.Id);
        // Expected pair: one stay (the kept one) and one cancellation (the dropped one), so the
        // cancelled booking is not also counted as a stay.
        Assert.Equal((1, 1), (row.Dto.StayCount, row.Dto.CancelledCount));
    }

    // A photo added to a room in the listing editor reaches the listing's publish panel
    [AvaloniaFact]
    public async Task A_room_photo_from_the_listing_editor_reaches_the_publish_panel()
    {
        await Session.MasterAsync();
        // The editor is opened for a rent listing, so a monthly price is the one set.
        var editor = ApplicationServiceProvider.CreateInstance<AddEditListingViewModel>(ListingKindType.Rent);
        editor.Name = "F4 Bouzaréah " + Guid.NewGuid().ToString("N")[..6];
        editor.RentByMonthPrice = 90000m;
        // The new piece becomes `Pieces[0]`, which receives one four-byte picture before the
        // listing is saved.
        await editor.Pieces.AddPieceCommand.Execute();
        editor.Pieces.Pieces[0].Pictures.Add(new ListingPiecePicture { Name = "salon.jpg", Content = [1, 2, 3, 4] });
        await editor.SaveCommand.Execute();
        Assert.Equal(string.Empty, editor.Error);

        // `ListingDto.Id` is read after the save, so the publish view model opens the listing that
        // was just stored.
        var publish = ApplicationServiceProvider.CreateInstance<ListingPublishViewModel>(new ListingPublishContext(editor.ListingDto.Id, editor.Name));
        await Session.LoadedAsync(publish);
        Assert.Equal("salon.jpg", Assert.Single(publish.Photos).Dto.Name);
    }

    // An owner is set from the record of a listing with a room; the activity tab offers
    // the owner exchange only once the listing has its owner
    [AvaloniaFact]
    public async Task An_owner_is_set_on_a_listing_with_rooms_and_the_activity_tab_then_offers_the_exchange()
    {
        await Session.MasterAsync();
        var (listing, owner) = await ShortTermAsync();
        // The listing is given one living room, so it is a listing with rooms before its owner is
        // set.
        await Service<IListingPieceService>().CreateAsync(new ListingPieceDto { ListingId = listing.Id, Name = "Salon", Type = ListingPieceType.LivingRoom, Size = 20 });
        // Builds a fresh activity tab for the given listing in its own window. It reads whether
        // the owner-exchange button is visible and closes the window, so every call reflects the
        // listing it is handed.
        bool ExchangeShown(ListingDto dto)
        {
            var tab = ApplicationServiceProvider.CreateInstance<ListingActivityTabViewModel>(dto);
            var window = new Window { Content = new ListingActivityTab { DataContext = tab, ViewModel = tab }, Width = 800, Height = 600 };
            window.Show();
            Dispatcher.UIThread.RunJobs();
            var shown = window.GetVisualDescendants().OfType<Button>().Single(b => b.Command == tab.LogOwnerExchangeCommand).IsVisible;
            window.Close();
            return shown;
        }
        // Before any owner is set, the exchange button is hidden.
        Assert.False(ExchangeShown(listing));

        var record = ApplicationServiceProvider.CreateInstance<ListingOverviewViewModel>(listing);
        await Session.LoadedAsync(record);
        await record.LoadOwnerCandidatesCommand.Execute();
        // The test issues no explicit save after choosing the owner. The loop polls the stored
        // listing for up to 100 × 25 ms, about 2.5 s, until its `ClientId` is set.
        record.SelectedOwner = record.OwnerCandidates.Single(c => c.Id == owner.Id);
        ListingDto saved = null;
        for (var i = 0; i < 100 && (saved = await Service<IListingAppService>().GetListingWithPiecesIncludedAsync(listing.Id)).ClientId is null; i++)
            await Task.Delay(25);
        Assert.Equal(owner.Id, saved.ClientId);
        // The tab is rebuilt from the reloaded listing, which now carries its owner, so the
        // exchange button shows.
        Assert.True(ExchangeShown(saved));
    }

    // Each rent's property shows once, as a link when it is a listing
    [AvaloniaFact]
    public async Task The_rents_page_draws_each_property_once()
    {
        await Session.MasterAsync();
        var (listing, tenant) = await ShortTermAsync();
        // The lease starts on the first day of the current month and runs 12 months at 50,000 per
        // month. It is activated before the rents page loads.
        var lease = await Service<ILeaseAppService>().SaveAsync(new SaveLeaseDto
        {
            TenantId = tenant.Id, PropertyKind = "listing", ListingId = listing.Id, PropertyId = listing.Id, PropertyLabel = listing.Name,
            StartDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1), DurationMonths = 12, MonthlyRent = 50_000m,
        });
        await Service<ILeaseAppService>().ActivateAsync(lease.Id);

        var rents = ApplicationServiceProvider.CreateInstance<RentsViewModel>();
        var window = new Window { Content = new RentsPage { DataContext = rents, ViewModel = rents }, Width = 1400, Height = 900 };
        window.Show();
        await Session.LoadedAsync(rents);
        Dispatcher.UIThread.RunJobs();
        // A property label is drawn as a panel holding exactly a button (the link) followed by a
        // text block. Only such panels are collected.
        var labels = window.GetVisualDescendants().OfType<Panel>()
            .Where(panel => panel.Children.Count == 2 && panel.Children[0] is Button && panel.Children[1] is TextBlock).ToList();
        Assert.NotEmpty(labels);
        // In every pair exactly one child is visible, so each property is shown once, either as a
        // link or as plain text.
        Assert.All(labels, panel => Assert.Single(panel.Children, child => child.IsVisible));
        window.Close();
    }

    // A request reopened from its list takes the offers' prices, saves, and is awarded
    [AvaloniaFact]
    public async Task A_reopened_price_request_saves_its_offers_and_is_awarded()
    {
        await Session.MasterAsync();
        // The project has no blocs and serves only as the carrier of the request, referenced as
        // `"promotion"` by its id.
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto { Name = "Résidence " + Guid.NewGuid().ToString("N")[..6], Blocs = [] });
        var saved = await Service<IPriceRequestService>().SaveAsync(new PriceRequestDto
        {
            Subject = "Menuiserie alu", Carrier = new CarrierRef("promotion", project.Id),
            Lines = [new PriceRequestLineDto { Designation = "Fenêtre 120x140", Quantity = 8, Unit = "u" }],
            Offers = [new PriceRequestOfferDto { SupplierId = await SupplierAsync() }, new PriceRequestOfferDto { SupplierId = await SupplierAsync() }],
        });
        var list = ApplicationServiceProvider.CreateInstance<PriceRequestsViewModel>();
        await Session.LoadedAsync(list);
        // The editor is opened from the list row's DTO, as reopening from the list does, and not
        // from the saved result.
        var editor = ApplicationServiceProvider.CreateInstance<AddEditPriceRequestViewModel>(new PriceRequestEditorContext(Assert.Single(list.Rows, r => r.Id == saved.Id).Dto));
        await Session.LoadedAsync(editor);
        // Both offers are marked received and priced on the single line: 30,000 for the first and
        // 32,000 for the second.
        for (var i = 0; i < 2; i++)
            (editor.Offers[i].IsReceived, editor.Offers[i].Prices[0].UnitPrice) = (true, 30_000m + i * 2_000m);
        await editor.SaveCommand.Execute();
        Assert.Equal(string.Empty, editor.EditorError);

        editor.AwardReason = "Moins-disant";
        // `Session.PanelAsync` returns the side panel the command opens, if any, together with the
        // command's still-pending task. The award here picks the first received offer in the
        // comparison.
        var (panel, awarding) = await Session.PanelAsync(async () => await editor.AwardCommand.Execute(editor.Comparison.First(r => r.Dto.IsReceived)));
        // The panel is closed before the award is awaited, so the command can finish.
        if (panel is not null) SlidingContentService.Instance.CloseSlidingContent(panel);
        await awarding;
        Assert.Equal(string.Empty, editor.EditorError);
        // The status is read back from storage to confirm that the award was persisted.
        Assert.Equal(PriceRequestStatus.Awarded, (await Service<IPriceRequestService>().GetAsync(saved.Id))!.Status);
    }

    // An order partly received keeps its situations and amendment open
    [AvaloniaFact]
    public async Task A_partly_received_order_opens_its_situations()
    {
        await Session.MasterAsync();
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto { Name = "Résidence " + Guid.NewGuid().ToString("N")[..6], Blocs = [] });
        var orders = Service<IPurchaseOrderAppService>();
        // The order is saved as a draft and then sent: 10 units at 1,200 with VAT at 19.
        var order = await orders.SendAsync((await orders.SaveDraftAsync(new CreatePurchaseOrderDto
        {
            SupplierId = await SupplierAsync(), Carrier = new CarrierRef("promotion", project.Id), Subject = "Ciment",
            Lines = [new PurchaseOrderLineDto { Designation = "Ciment CPJ 45", Quantity = 10, UnitPrice = 1200m, VatRate = 19 }],
        })).Id);
        var receipt = ApplicationServiceProvider.CreateInstance<GoodsReceiptViewModel>(new GoodsReceiptContext(order));
        await Session.LoadedAsync(receipt);
        // Receiving 4 of the 10 ordered units leaves 6 outstanding, which makes the order partly
        // received.
        receipt.Lines[0].Quantity = 4;
        await receipt.SaveCommand.Execute();

        var page = ApplicationServiceProvider.CreateInstance<PurchaseOrdersViewModel>();
        await Session.LoadedAsync(page);
        var row = Assert.Single(page.Orders, r => r.Dto.Id == order.Id);
        Assert.Equal(PurchaseOrderStatus.PartiallyReceived, row.Dto.Status);
        Assert.True(row.CanAmend);
        // Opening situations must put a `SituationsViewModel` in the side panel. The panel is
        // closed before the command's task is awaited.
        var (panel, opening) = await Session.PanelAsync(async () => await page.OpenSituationsCommand.Execute(row));
        Assert.IsType<SituationsViewModel>(panel);
        SlidingContentService.Instance.CloseSlidingContent(panel);
        await opening;
    }

    // The order editor's supplier box shows the supplier's name
    [AvaloniaFact]
    public async Task The_order_editor_shows_the_chosen_supplier_by_name()
    {
        await Session.MasterAsync();
        var supplier = await SupplierAsync();
        var editor = ApplicationServiceProvider.CreateInstance<AddEditPurchaseOrderViewModel>(new PurchaseOrderEditorContext());
        var window = new Window { Content = new AddEditPurchaseOrderView { DataContext = editor, ViewModel = editor }, Width = 900, Height = 900 };
        window.Show();
        await Session.LoadedAsync(editor);
        editor.EditSupplier = editor.Suppliers.Single(s => s.Id == supplier);
        Dispatcher.UIThread.RunJobs();
        // Of the entity pickers in the view, the supplier box is the one whose items source is the
        // very collection `editor.Suppliers`.
        var box = window.GetVisualDescendants().OfType<EntityPicker>().First(p => ReferenceEquals(p.ItemsSource, editor.Suppliers));
        Assert.Equal(editor.EditSupplier.Name, box.Text);
        window.Close();
    }
}
