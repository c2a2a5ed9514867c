/*
 * Database tests for printed output over the shared AreasB fixture. The template list must show
 * readable names and module labels, the purchase order must print its retention rate, and the
 * listing showcase must inline its photos. IDocumentOutput must write into the user's documents
 * folder, creating it when needed. Each test opens its own scope, so scoped services are not
 * shared between tests.
 */
using CytaVex.Enums;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using CytaVex.Print.Documents;
using CytaVex.Purchases;
using Microsoft.Extensions.DependencyInjection;
using CytaVex.Application.AreasB.Tests.Database;

namespace CytaVex.Application.AreasA.Tests.Database;

/// <summary>What the printed documents read: their names in Settings → Impression, their values, and where they are written.</summary>
public class PrintedDocumentTests(AreasBDatabase database) : IClassFixture<AreasBDatabase>
{
    [Fact]
    public async Task The_documents_list_names_every_shipped_document_and_its_module_in_words()
    {
        using var scope = database.Services.CreateScope();
        var rows = await scope.ServiceProvider.GetRequiredService<IDocumentTemplateService>().GetAllAsync(Language.French);
        var modules = scope.ServiceProvider.GetRequiredService<IDocumentCatalog>().All.Select(document => document.Module).ToHashSet();

        // For shipped templates (not IsOwn), the name must differ from the key, and the module
        // shown must be a label rather than one of the catalog's raw module values.
        Assert.All(rows.Where(row => !row.IsOwn), row =>
        {
            Assert.NotEqual(row.Key, row.Name);
            Assert.DoesNotContain(row.Module, modules);
        });
        // phase-budget must appear under the Chantier label.
        Assert.Contains(rows, row => row.Key == "phase-budget" && row.Module == "Chantier");
    }

    [Fact]
    public async Task A_purchase_order_prints_its_retention_rate_as_a_percentage()
    {
        using var scope = database.Services.CreateScope();
        var order = new PurchaseOrderDto { Number = "BC-7", SupplierName = "Sarl Batir", Subject = "Gros œuvre", RetentionPercent = 5m, RetentionAmount = 5_950m, TotalInclTax = 119_000m };

        var document = await scope.ServiceProvider.GetRequiredService<IPurchaseOrderDocumentService>().BuildAsync(order);

        // HTML entities are decoded first; a narrow no-break space separates the 5 from the
        // percent sign.
        Assert.Contains("Retenue de garantie (5\u202F%)", System.Net.WebUtility.HtmlDecode(document.Html));
    }

    [Fact]
    public async Task The_showcase_sheet_prints_its_photos_as_pictures_names_the_city_and_labels_its_price_once()
    {
        using var scope = database.Services.CreateScope();
        var provider = scope.ServiceProvider;
        var listing = await provider.GetRequiredService<IListingAppService>().CreateAsync(new ListingDto { Name = "Villa Sidi Yahia", Kind = ListingKindType.Sale, City = "Alger", Size = 180, PreferredSellingPrice = 32_000_000m });
        var files = provider.GetRequiredService<CytaVex.Files.IFilesService>();
        // The two uploads have different bytes, so the gallery holds two separate photos.
        var photos = new List<CytaVex.Files.File> { await files.UploadFile("facade.png", [0x89, 0x50, 0x4E, 0x47]), await files.UploadFile("salon.png", [0x89, 0x50, 0x4E, 0x48]) };
        await provider.GetRequiredService<IListingAppService>().AddPicturesInBulkToGalleryAsync(listing.Id, photos);
        // Saved before building, so the showcase reads the gallery from the database.
        await provider.GetRequiredService<CytaVex.Domain.IUnitOfWork>().SaveChangesAsync();

        var html = (await provider.GetRequiredService<IListingShowcaseService>().BuildAsync(listing.Id)).Html;

        // Each photo is inlined as a data URI, giving exactly two img tags.
        Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(html, "<img src=\"data:image/").Count);
        Assert.Contains("<td>Ville</td><td>Alger</td>", html);
        // The price line carries its own label, printed once.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(System.Net.WebUtility.HtmlDecode(html), "Prix"));
    }

    [Fact]
    public async Task A_printed_document_goes_to_the_documents_folder_even_before_it_exists()
    {
        using var scope = database.Services.CreateScope();
        // A fresh HOME with no Documents folder yet, so the output has to create the whole path.
        var home = Directory.CreateTempSubdirectory("cytavex-home-").FullName;
        var (path, opener) = (Environment.GetEnvironmentVariable("PATH"), Directory.CreateTempSubdirectory("cytavex-no-opener-").FullName);
        // A stub xdg-open that exits with 0 is put first on PATH, so opening the written file
        // launches nothing during the test.
        File.WriteAllText(Path.Combine(opener, "xdg-open"), "#!/bin/sh\nexit 0\n");
        // The stub must be executable for the shell to run it.
        File.SetUnixFileMode(Path.Combine(opener, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var before = Environment.GetEnvironmentVariable("HOME");
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("PATH", opener + ":" + path);
        try
        {
            var written = await scope.ServiceProvider.GetRequiredService<IDocumentOutput>().OpenAsync(new DocumentResult("receipt", "<p>Reçu</p>", "recu-R-1", []));

            // The file is written under HOME/Documents/CytaVexDocuments/Documents, inside the
            // temporary HOME.
            Assert.StartsWith(Path.Combine(home, "Documents", "CytaVexDocuments", "Documents"), written);
            Assert.True(File.Exists(written));
        }
        finally
        {
            // HOME and PATH are process-wide, so they are restored even when an assertion fails.
            Environment.SetEnvironmentVariable("HOME", before);
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.Delete(home, true);
        }
    }
}
