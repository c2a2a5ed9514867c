/*
 * Drives the home dashboard, the documents library, the warranty registry and the assistant as a
 * signed-in user would. View models come from the shared helpers, and views are shown in headless
 * windows. Documents are seeded through the files service, some with an expiry date, and then
 * found again through alerts, searches or previews. The assistant tests check that the licence
 * gate keeps the chat, the classifier and the background reading from doing anything. The
 * embedding store and its cosine measure are checked directly.
 */
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CytaVex.Ai;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.Tests;
using CytaVex.Files;
using CytaVex.Modules.Ai.Services;
using CytaVex.Modules.Ai.ViewModels;
using CytaVex.Modules.Documents.ViewModels;
using CytaVex.Modules.Documents.Views;
using CytaVex.Modules.Home.ViewModels;
using CytaVex.Modules.Home.Views;
using CytaVex.Modules.Agenda.ViewModels;
using ReactiveUI;
using static CytaVex.Modules.Agenda.Tests.AgendaJobTests;

namespace CytaVex.Modules.Agenda.Tests;

/// <summary>Jobs of the home dashboard, the documents module and the assistant.</summary>
public class HomeDocumentsAiJobTests
{
    /// <summary>
    /// Resolves a new per-call files service on every use rather than holding one.
    /// </summary>
    private static IFilesService Files => ApplicationServiceProvider.CreatePerCallService<IFilesService>();

    /// <summary>
    /// Archives a four-byte document under a unique key in the company module and returns its id.
    /// When an expiry date is given, it is set on the returned file and saved with a second call,
    /// because the archive call takes no expiry.
    /// </summary>
    private static async Task<Guid> ArchiveAsync(string name, DateTime? expiry = null)
    {
        var file = await Files.ArchiveGeneratedAsync("test/" + Guid.NewGuid(), CytaVex.Enums.Module.Company, null,
            "Contract", name, [1, 2, 3, 4], "application/octet-stream");
        if (expiry != null)
        {
            file.ExpiryDate = expiry;
            await Files.UpdateAsync(file);
        }
        return file.Id;
    }

    [AvaloniaFact]
    public async Task The_modules_put_their_pages_in_the_menu_and_their_widgets_on_the_dashboard()
    {
        var master = await SignedInAsync();
        var pages = master.MenuItems.Select(item => item.Type).ToList();
        Assert.Contains(typeof(AgendasListViewModel), pages);
        Assert.Contains(typeof(DocumentsViewModel), pages);
        Assert.Contains(typeof(WarrantiesViewModel), pages);
        Assert.Equal(typeof(AiChatPageViewModel),
            CytaVex.Apps.ViewModels.Home.MasterPageViewModel.FindAiAssistantPage(CytaVex.Apps.Startup.AppBootstrapper.Modules.MenuContributions));
        // Dashboard widgets come from the modules' contributions, and each asserted widget type
        // must be among them.
        var widgets = CytaVex.Apps.Startup.AppBootstrapper.Modules.DashboardContributions.Select(d => d.WidgetViewModelType).ToList();
        Assert.Contains(typeof(OverviewWidgetViewModel), widgets);
        Assert.Contains(typeof(AlertsWidgetViewModel), widgets);
    }

    [AvaloniaFact]
    public async Task The_overview_counts_the_clients_and_opens_in_a_window()
    {
        var master = await SignedInAsync();
        var overview = New<OverviewWidgetViewModel>(master);
        await Until(() => overview.HomeStats != null);
        var clients = await ApplicationServiceProvider.CreatePerCallService<CytaVex.Clients.IClientAppService>().GetClientsCountAsync();
        // The widget's client total must equal the count the client service reports.
        Assert.Equal(clients, overview.HomeStats.TotalClientsAmount);

        var window = new Window { Content = new OverviewWidgetView { DataContext = overview, ViewModel = overview } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        window.Close();
    }

    // An expired document raises today's alert, whose link opens the library listing it
    [AvaloniaFact]
    public async Task An_expired_document_is_an_alert_that_opens_the_document_library()
    {
        var master = await SignedInAsync();
        // An expiry three days before today makes the document expired, and the alert for it must
        // carry the red brush.
        await ArchiveAsync("Attestation d'assurance 2025.pdf", DateTime.Today.AddDays(-3));
        var alerts = New<AlertsWidgetViewModel>(master);
        await Until(() => alerts.IsLoaded);
        // The first load can meet the dashboard's own widgets loading at the same time (a save of
        // another module's service fails then); the widget's Refresh is the user's way out too.
        if (alerts.IsShowSaveError) await alerts.RefreshCommand.Execute();
        // Single also fails if the expired document raised two red document alerts.
        var alert = Assert.Single(alerts.Alerts, a => a.PageTarget == "DocumentsViewModel" && a.BrushKey == "RedBrush");

        // Opening the alert navigates the master router, so the current view model must now be the
        // library.
        await alerts.OpenAlertCommand.Execute(alert);
        var library = Assert.IsType<DocumentsViewModel>(master.Router.GetCurrentViewModel());
        await Until(() => library.IsLoaded);
        // The listing may hold many documents archived by other tests; searching narrows it so the
        // expired one can be found.
        library.SearchText = "Attestation d'assurance";
        await Until(() => library.Documents.Any(d => d.FileName == "Attestation d'assurance 2025.pdf" && d.IsExpired));

        var window = new Window { Content = new DocumentsPage { DataContext = library, ViewModel = library } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        window.Close();
    }

    // The search of the library
    [AvaloniaFact]
    public async Task The_library_search_keeps_only_the_matching_documents()
    {
        var master = await SignedInAsync();
        await ArchiveAsync("Plan de masse.pdf");
        await ArchiveAsync("Permis de construire.pdf");
        var library = New<DocumentsViewModel>(master);
        await Until(() => library.IsLoaded);
        library.SearchText = "Permis";
        // Count > 0 keeps the All check from passing on an empty list. The other archived file
        // must be filtered out.
        await Until(() => library.Documents.Count > 0 && library.Documents.All(d => d.FileName.Contains("Permis")));
    }

    // An unreachable shared folder warns every workstation through the bell; a reachable one does not
    [AvaloniaFact]
    public async Task An_unreachable_shared_folder_raises_the_storage_alert()
    {
        await SignedInAsync();
        // A scope of the shell's services gives one database context, whose tracked company entity
        // is changed and saved in place.
        using var scope = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.CreateScope(ShellSession.Services);
        var sp = scope.ServiceProvider;
        var db = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<CytaVex.EntityFrameworkCore.PlatformDbContext>(sp);
        var companyId = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<CytaVex.Domain.ICurrentCompany>(sp).CompanyId;
        var company = db.Set<CytaVex.Company.Company>().Single(c => c.Id == companyId);
        // The original path is kept so that the finally block restores it whatever the asserts do.
        var before = company.SharedFileStoragePath;
        try
        {
            company.SharedFileStoragePath = "/proc/cytavex-share";
            db.SaveChanges();
            // A new alert service is made after each save so that it reads the path just stored.
            // The unreachable path must yield exactly one notification naming it.
            var bell = New<CytaVex.Modules.Documents.Services.SharedStorageAlertService>();
            var alert = Assert.Single(await bell.GetNotificationsAsync());
            Assert.Contains("/proc/cytavex-share", alert.Detail);

            // A fresh folder path under the system temp directory must count as reachable, so no
            // notification is raised.
            company.SharedFileStoragePath = Path.Combine(Path.GetTempPath(), "cytavex-share-" + Guid.NewGuid().ToString("N"));
            db.SaveChanges();
            Assert.Empty(await New<CytaVex.Modules.Documents.Services.SharedStorageAlertService>().GetNotificationsAsync());
        }
        finally
        {
            company.SharedFileStoragePath = before;
            db.SaveChanges();
        }
    }

    // The preview of an image document
    [AvaloniaFact]
    public async Task The_preview_shows_an_image_document_and_offers_no_pages()
    {
        await SignedInAsync();
        using var png = new MemoryStream();
        // A blank 4 by 4 bitmap at 96 dpi is saved as PNG bytes, giving the preview a real image
        // with the image/png type.
        new Avalonia.Media.Imaging.WriteableBitmap(new Avalonia.PixelSize(4, 4), new Avalonia.Vector(96, 96)).Save(png);
        var file = await Files.ArchiveGeneratedAsync("test/" + Guid.NewGuid(), CytaVex.Enums.Module.Company, null,
            "Photo", "Façade.png", png.ToArray(), "image/png");
        var preview = New<DocumentPreviewViewModel>(file.Id);
        await Until(() => preview.IsLoaded);
        Assert.True(preview.IsImage);
        Assert.NotNull(preview.Image);
        // An image has no pages to step through, so HasPages stays false.
        Assert.False(preview.HasPages);
        var window = new Window { Content = new DocumentPreviewView { DataContext = preview, ViewModel = preview } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        window.Close();
    }

    [AvaloniaFact]
    public async Task The_warranty_registry_loads_and_its_page_opens()
    {
        var master = await SignedInAsync();
        var registry = New<WarrantiesViewModel>(master);
        await Until(() => registry.IsLoaded);
        var window = new Window { Content = new WarrantiesPage { DataContext = registry, ViewModel = registry } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        window.Close();
    }

    // The assistant page opens from the program, and stays closed behind the licence gate
    [AvaloniaFact]
    public async Task The_assistant_page_stays_unavailable_behind_the_licence_gate()
    {
        var master = await SignedInAsync();
        var page = New<AiChatPageViewModel>(master);
        // With the gate closed, the page, the assistant surface and the chat widget all report
        // unavailable. The page's view must still open below.
        Assert.False(page.IsAvailable);
        Assert.False(ApplicationServiceProvider.ResolveService<AiGate>().IsSurfaceVisible);
        Assert.False(New<AiChatWidgetViewModel>().IsAvailable);

        var window = new Window { Content = new CytaVex.Modules.Ai.Views.AiChatPage { DataContext = page, ViewModel = page } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        window.Close();
    }

    // Behind the licence gate the classifier sends nothing to read
    [AvaloniaFact]
    public async Task The_classifier_reads_nothing_behind_the_licence_gate()
    {
        await SignedInAsync();
        var classifier = ApplicationServiceProvider.CreatePerCallService<IDocumentAiClassifier>();
        // A null result means nothing was classified for this plain-text invoice line.
        Assert.Null(await classifier.ClassifyAsync("Facture n° 12, échéance 30/06"u8.ToArray(), "text/plain", null));
    }

    // Behind the licence gate the background reading stops at the first document and leaves it waiting
    [AvaloniaFact]
    public async Task The_background_reading_leaves_documents_waiting_behind_the_licence_gate()
    {
        await SignedInAsync();
        using var png = new MemoryStream();
        new Avalonia.Media.Imaging.WriteableBitmap(new Avalonia.PixelSize(8, 8), new Avalonia.Vector(96, 96)).Save(png);
        var id = (await Files.ArchiveGeneratedAsync("test/" + Guid.NewGuid(), CytaVex.Enums.Module.Company, null, "Photo",
            "Scan du compromis.png", png.ToArray(), "image/png")).Id;
        // The run must read nothing and give a non-empty reason in Unavailable. The document's
        // AiReadAt stays null, so it is still waiting.
        var outcome = await ApplicationServiceProvider.CreatePerCallService<IDocumentReadingPass>().RunAsync(5);
        Assert.Equal(0, outcome.Read);
        Assert.False(string.IsNullOrEmpty(outcome.Unavailable));
        Assert.Null((await Files.GetFile(id)).AiReadAt);
    }

    // The vectors of the search by meaning
    [AvaloniaFact]
    public async Task The_embedding_store_ranks_the_nearest_record_first_and_skips_unchanged_chunks()
    {
        var master = await SignedInAsync();
        var store = ApplicationServiceProvider.CreatePerCallService<IAiEmbeddingStore>();
        Guid near = Guid.NewGuid(), far = Guid.NewGuid();
        // Two client records are stored, each with one chunk, one hash and vectors at right angles
        // to each other.
        await store.UpsertAsync("client", near, "bge-m3", [new EmbeddedChunk(0, "Dupont", [1f, 0f, 0f], "h1")]);
        await store.UpsertAsync("client", far, "bge-m3", [new EmbeddedChunk(0, "Martin", [0f, 1f, 0f], "h2")]);
        // Upserting the same chunk with the same hash again reports it as skipped.
        var again = await store.UpsertAsync("client", near, "bge-m3", [new EmbeddedChunk(0, "Dupont", [1f, 0f, 0f], "h1")]);
        Assert.Equal(1, again.Skipped);

        // The query [0.9, 0.1, 0] is nearest to [1, 0, 0], so the first hit must be the "near"
        // record. A search limited to "project" finds none of the client vectors.
        var hits = await store.SearchAsync([0.9f, 0.1f, 0f], ["client"]);
        Assert.Equal(near, hits[0].EntityId);
        Assert.Empty(await store.SearchAsync([1f, 0f, 0f], ["project"]));

        await store.DeleteAsync("client", near);
        // Deleting the record also leaves no stored chunk hashes for it.
        Assert.Empty(await store.HashesAsync("client", near));
    }

    [Fact]
    public void Cosine_is_zero_for_vectors_of_different_length_or_null_norm()
    {
        // [1, 1] and [2, 2] point the same way: a dot product of 4 over norms √2 × √8 = 4 gives 1,
        // checked to six decimals. A length mismatch or a zero vector must give 0.
        Assert.Equal(1, AiEmbeddingStoreService.Cosine([1f, 1f], [2f, 2f]), 6);
        Assert.Equal(0, AiEmbeddingStoreService.Cosine([1f], [1f, 0f]));
        Assert.Equal(0, AiEmbeddingStoreService.Cosine([0f, 0f], [1f, 0f]));
    }
}
