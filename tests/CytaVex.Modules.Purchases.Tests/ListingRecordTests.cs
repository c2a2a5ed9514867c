/*
 * Tests a listing's record and its tabs end to end in a headless session. ListingAsync creates a
 * listing with a city, size, rent and preferred selling price. ClientAsync creates a client and
 * reads it back as a GetClientDto. Each test opens a record, tab or dialog view model through the
 * provider, waits for Session.LoadedAsync, acts through its commands, and checks the result both
 * on the view model and through the services. Editors that open as panels are caught with
 * Session.PanelAsync, whose opening task is awaited after the editor saves.
 */
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CytaVex.Ai;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Crm;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using CytaVex.Modules.Listings;
using CytaVex.Modules.Listings.ViewModels;
using CytaVex.Modules.Listings.Views;
using CytaVex.Modules.Sales.ViewModels;
using CytaVex.Rentals;
using CytaVex.Sales;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Modules.Purchases.Tests;

/// <summary>A listing's record and its tabs.</summary>
public class ListingRecordTests
{
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    /// <summary>
    /// Both a monthly rent and a selling price are set, so one helper serves both rent and sale
    /// tests. The tag keeps each run's listing name distinct.
    /// </summary>
    private static Task<ListingDto> ListingAsync(ListingKindType kind) =>
        Service<IListingAppService>().CreateAsync(new ListingDto
        {
            Name = "Villa Chéraga " + Guid.NewGuid().ToString("N")[..6], Kind = kind, City = "Alger", Size = 220,
            RentByMonthPrice = 150_000m, PreferredSellingPrice = 45_000_000m,
        });

    private static async Task<GetClientDto> ClientAsync()
    {
        var tag = Guid.NewGuid().ToString("N")[..6];
        var client = await Service<IClientAppService>().CreateAsync(new CreateClientDto
        {
            FirstName = "Yacine", LastName = "Mansouri " + tag, Phone = "0770" + tag[..4], Email = "", Address = "", BirthPlace = ""
        });
        // The created client is re-read from the full client list so callers get a GetClientDto,
        // whose Id is then matched against candidates and contacts.
        return (await Service<IClientAppService>().GetAllClientsWithNoIncludeAsync()).Single(c => c.Id == client.Id);
    }

    // The record opens in a window on its view model, and an owner is assigned from it
    [AvaloniaFact]
    public async Task The_listing_record_opens_and_takes_an_owner()
    {
        await Session.MasterAsync();
        var listing = await ListingAsync(ListingKindType.Rent);
        var owner = await ClientAsync();
        var record = ApplicationServiceProvider.CreateInstance<ListingOverviewViewModel>(listing);
        var window = new Window { Content = new ListingOverview { DataContext = record, ViewModel = record }, Width = 1200, Height = 800 };
        window.Show();
        await Session.LoadedAsync(record);
        // HasNoOwner is read only after loading has finished and the dispatcher has run.
        Dispatcher.UIThread.RunJobs();
        Assert.True(record.HasNoOwner);

        // The candidates are loaded explicitly, then the owner is picked by id. Saving follows
        // from the pick and is polled for in the stored listing, up to 100 rounds of 25 ms.
        await record.LoadOwnerCandidatesCommand.Execute();
        record.SelectedOwner = record.OwnerCandidates.Single(c => c.Id == owner.Id);
        for (var i = 0; i < 100 && (await Service<IListingAppService>().GetListingWithPiecesIncludedAsync(listing.Id)).ClientId is null; i++)
            await Task.Delay(25);
        Assert.Equal(owner.Id, (await Service<IListingAppService>().GetListingWithPiecesIncludedAsync(listing.Id)).ClientId);
        Assert.False(record.HasNoOwner);
        window.Close();
    }

    // A description edited from the record shows in the record once saved
    [AvaloniaFact]
    public async Task A_description_edited_from_the_record_shows_in_it_once_saved()
    {
        await Session.MasterAsync();
        var listing = await ListingAsync(ListingKindType.Rent);
        var record = ApplicationServiceProvider.CreateInstance<ListingOverviewViewModel>(listing);
        await Session.LoadedAsync(record);

        // PanelAsync runs the edit command and returns the panel it opens together with a task for
        // the opening. That task is awaited only after saving, so the record is checked once the
        // panel's flow has finished.
        var (panel, opening) = await Session.PanelAsync(async () => await record.EditListingCommand.Execute());
        var editor = Assert.IsType<AddEditListingViewModel>(panel);
        editor.Description = "Villa lumineuse avec jardin.";
        await editor.SaveCommand.Execute();
        await opening;

        // The record's own dto must carry the new description without the record being reopened.
        Assert.Equal("Villa lumineuse avec jardin.", record.ListingDto.Description);
        Assert.True(record.HasDescription);
    }

    // Photos are reordered and the cover chosen for publication; the bundle carries them
    [AvaloniaFact]
    public async Task Publication_reorders_the_photos_and_sets_the_cover()
    {
        await Session.MasterAsync();
        var listing = await ListingAsync(ListingKindType.Rent);
        using (var scope = ApplicationServiceProvider.Provider.CreateScope())
        {
            // The photos are uploaded files; attaching them leaves the change to the caller's unit of work.
            var files = scope.ServiceProvider.GetRequiredService<CytaVex.Files.IFilesService>();
            // Two files are uploaded in the order facade then salon, which is the starting photo
            // order the test expects.
            var photos = new List<CytaVex.Files.File> { await files.UploadFile("facade.jpg", [1, 2, 3]), await files.UploadFile("salon.jpg", [4, 5, 6]) };
            await scope.ServiceProvider.GetRequiredService<IListingAppService>().AddPicturesInBulkToGalleryAsync(listing.Id, photos);
            await scope.ServiceProvider.GetRequiredService<CytaVex.Domain.IUnitOfWork>().SaveChangesAsync();
        }

        var publish = ApplicationServiceProvider.CreateInstance<ListingPublishViewModel>(new ListingPublishContext(listing.Id, listing.Name));
        await Session.LoadedAsync(publish);
        Assert.Equal(2, publish.Photos.Count);
        // Remembers the second photo so it can be followed through the moves.
        var second = publish.Photos[1].FileId;

        // Moving the second photo up puts it first.
        await publish.MoveUpCommand.Execute(publish.Photos[1]);
        Assert.Equal(second, publish.Photos[0].FileId);
        // Photos[1] is now the photo that was first. Making it the cover is expected to bring it
        // to the front, so the remembered photo no longer leads.
        await publish.SetCoverCommand.Execute(publish.Photos[1]);
        Assert.NotEqual(second, publish.Photos[0].FileId);
        Assert.True(string.IsNullOrEmpty(publish.Error), publish.Error);

        // The bundle is built from what was saved, so it must count both photos.
        var bundle = await Service<IListingShowcaseService>().BuildBundleAsync(listing.Id, 12);
        Assert.Equal(2, bundle.PhotoCount);
    }

    // A quote made from the Sale tab lists there; once sent and accepted it agrees the sale,
    // which is then confirmed
    [AvaloniaFact]
    public async Task A_quote_from_the_sale_tab_agrees_and_confirms_the_sale()
    {
        await Session.MasterAsync();
        var listing = await ListingAsync(ListingKindType.Sale);
        var buyer = await ClientAsync();
        var tab = ApplicationServiceProvider.CreateInstance<ListingSaleTabViewModel>(listing);
        await Session.LoadedAsync(tab);
        // A sale listing with no quote yet must allow a new quote.
        Assert.True(tab.CanQuote);

        var (panel, opening) = await Session.PanelAsync(async () => await tab.NewQuoteCommand.Execute());
        var editor = Assert.IsType<AddEditQuoteViewModel>(panel);
        await Session.LoadedAsync(editor);
        // The buyer is chosen among the editor's loaded clients. The offer of 44 000 000 sits just
        // under the 45 000 000 preferred price.
        editor.SelectedClient = editor.Clients.Single(c => c.Id == buyer.Id);
        editor.ProposedPrice = 44_000_000m;
        await editor.ConfirmCommand.Execute();
        Assert.True(string.IsNullOrEmpty(editor.Error), editor.Error);
        await opening;

        // The quote confirmed in the editor now appears as the tab's only row.
        var row = Assert.Single(tab.Rows);
        await Service<IQuoteAppService>().SendAsync(row.Dto.Id);
        // A new tab is created after sending so its rows load again, with the quote in its sent
        // state. Accepting that quote must give the listing an agreement and allow confirming the
        // sale.
        tab = ApplicationServiceProvider.CreateInstance<ListingSaleTabViewModel>(listing);
        await Session.LoadedAsync(tab);
        await tab.AcceptCommand.Execute(Assert.Single(tab.Rows));
        Assert.True(tab.HasAgreement);
        Assert.True(tab.CanConfirmSale);

        await Service<IListingSaleService>().ConfirmSaleAsync(listing.Id);
        // Once ConfirmSaleAsync has run, the sale state must offer cancellation.
        Assert.True((await Service<IListingSaleService>().GetStateAsync(listing.Id)).CanCancelSale);
    }

    // The listing's leases and works show on their tabs; a visit is logged with its contact
    [AvaloniaFact]
    public async Task The_leases_works_and_activity_tabs_follow_the_listing()
    {
        await Session.MasterAsync();
        var listing = await ListingAsync(ListingKindType.Rent);
        var tenant = await ClientAsync();
        // The lease is saved through the service so the leases tab has exactly one row to load,
        // with this tenant.
        await Service<ILeaseAppService>().SaveAsync(new SaveLeaseDto
        {
            TenantId = tenant.Id, PropertyKind = "listing", ListingId = listing.Id, PropertyId = listing.Id, PropertyLabel = listing.Name,
            StartDate = DateTime.Today, DurationMonths = 12, MonthlyRent = 150_000m,
        });
        var leases = ApplicationServiceProvider.CreateInstance<ListingLeasesTabViewModel>(listing);
        await Session.LoadedAsync(leases);
        Assert.Equal(tenant.Id, Assert.Single(leases.Rows).Dto.TenantId);

        var works = ApplicationServiceProvider.CreateInstance<ListingWorksTabViewModel>(listing);
        await Session.LoadedAsync(works);
        // The works tab only needs to have built its inner works view model.
        Assert.NotNull(works.WorksVm);

        var visit = ApplicationServiceProvider.CreateInstance<LogListingVisitViewModel>(new ListingLogContext(listing, ListingLogKind.Visit));
        await Session.LoadedAsync(visit);
        // Saving stays disabled until a contact is chosen, and the tenant must be among the
        // contacts offered.
        Assert.False(visit.CanSave);
        visit.SelectedContact = visit.Contacts.Single(c => c.Id == tenant.Id);
        await visit.SaveCommand.Execute();
        Assert.False(visit.HasError, visit.Error);
        // The visit must be the listing's only timeline entry and be stored as a Viewing
        // interaction.
        var logged = Assert.Single(await Service<IPartyInteractionAppService>().GetSubjectTimelineAsync(ActivitySubjectType.Listing, listing.Id));
        Assert.Equal(InteractionType.Viewing, logged.Type);
    }

    // The listing's ad action gathers what the record holds and names what is missing; with
    // the assistant closed it is not offered and a run is refused
    [AvaloniaFact]
    public async Task The_ad_action_gathers_the_listing_and_stays_behind_the_assistant_gate()
    {
        await Session.MasterAsync();
        var listing = await ListingAsync(ListingKindType.Rent);
        // The listings module must offer exactly one quick action for the "listing" entity type.
        var action = Assert.Single(new ListingsModule().GetAiQuickActions(), a => a.EntityType == "listing");
        var context = await action.GatherAsync(listing.Id);
        Assert.Equal(listing.Name, context.Fields["nom"]);
        Assert.Equal("Alger", context.Fields["ville"]);
        // The listing was created without a "quartier", so the gathered context reports it as
        // missing beside the "nom" and "ville" fields it found.
        Assert.Contains("quartier", context.Missing);

        var registry = ApplicationServiceProvider.ResolveService<AiQuickActionRegistry>();
        // With the assistant closed, the registry lists no action for listings. A run does not
        // succeed even for the action gathered directly from the module.
        Assert.Empty(registry.For("listing"));
        Assert.False((await registry.RunAsync(action, listing.Id)).Succeeded);
    }
}
