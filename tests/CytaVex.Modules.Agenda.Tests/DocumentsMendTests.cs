/*
 * Headless UI tests for document pages in several modules, reached the way a user reaches them. A
 * test opens a page in a window and clicks a row's ⋮ menu with simulated pointer input, or it runs
 * a command that opens a sliding panel. PanelAsync returns the panel's view model along with a
 * task that is awaited after saving. Opener captures the path of the file the program opens. Tests
 * name their data with a random key, so searches find only their own rows.
 */
using System.Globalization;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.Converters;
using CytaVex.Apps.Module.Clients.ViewModels;
using CytaVex.Apps.Module.Clients.Views.Overview.Tabs;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Chantier;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Files;
using CytaVex.Modularity;
using CytaVex.Modules.Documents.ViewModels;
using CytaVex.Modules.Documents.Views;
using CytaVex.Modules.Settings.ViewModels.Tabs.Documents;
using static CytaVex.Modules.Agenda.Tests.AgendaJobTests;
using static CytaVex.Modules.Agenda.Tests.DocumentsPlatformJobTests;
using StoredFile = CytaVex.Files.File;
using static CytaVex.Apps.Tests.PointerInput;

namespace CytaVex.Modules.Agenda.Tests;

/// <summary>Issues 53 and 55: the documents' row menus, a warranty's record, a client document's opening and a document's typed name.</summary>
public class DocumentsMendTests
{
    /// <summary>Shows the page and lets it settle, then clicks its first row's ⋮ and that menu's item of that text, once each.</summary>
    private static async Task ClickRowMenuAsync(UserControl page, string textKey)
    {
        // The window closes in finally even when a lookup or a click throws, so no window stays
        // open.
        var window = new Window { Content = page, Width = 1400, Height = 900 };
        window.Show();
        try
        {
            // Waits for a visible row menu, then pauses for a fixed time and flushes the
            // dispatcher so layout settles before the click.
            await Until(() => window.GetVisualDescendants().OfType<RowActions>().Any(r => r.IsEffectivelyVisible));
            await Task.Delay(1500);
            Dispatcher.UIThread.RunJobs();
            // The first visible RowActions is the top row's menu.
            var menu = window.GetVisualDescendants().OfType<RowActions>().First(r => r.IsEffectivelyVisible);
            Click(window, menu);
            await Task.Delay(1000);
            Dispatcher.UIThread.RunJobs();
            // The item is found by its localized caption under the menu's Actions; Single fails if
            // that caption is missing or appears twice.
            var item = menu.Actions.GetVisualDescendants().OfType<ToolbarAction>().Single(a => a.Text == LanguageLocalizer.Instance[textKey]);
            // The click is aimed through the item's own visual root, cast to TopLevel, rather than
            // through the page window.
            Click((TopLevel)item.GetVisualRoot(), item);
        }
        finally
        {
            window.Close();
        }
    }

    // A pointer press and release on a row's ⋮, then on Aperçu, opens the preview
    [AvaloniaFact]
    public async Task The_documents_rows_menu_opens_the_preview()
    {
        var master = await SignedInAsync();
        // Six hex characters of a new GUID make the name unique, so the search narrows the library
        // to this one file.
        var name = "Menu " + Guid.NewGuid().ToString("N")[..6];
        await ApplicationServiceProvider.CreatePerCallService<IFilesService>().CreateAsync(new StoredFile { Name = name, FileName = name + ".txt", FileKey = name, Content = [1], Length = 1, ContentType = "text/plain" });
        var library = New<DocumentsViewModel>(master);
        await Until(() => library.IsLoaded);
        library.SearchText = name;
        await Until(() => library.Documents.Count == 1);

        // The click runs inside PanelAsync so the preview panel it opens is captured; the panel is
        // then closed again.
        var (preview, _) = await PanelAsync<DocumentPreviewViewModel>(() => ClickRowMenuAsync(new DocumentsPage { DataContext = library, ViewModel = library }, "Preview"));
        SlidingContentService.Instance.CloseSlidingContent(preview);
    }

    // Garanties → row ⋮ Ouvrir shows the warranty's record through a view of its own
    [AvaloniaFact]
    public async Task A_warranty_record_opens_as_a_control()
    {
        var master = await SignedInAsync();
        var registry = New<WarrantiesViewModel>(master);
        // The row is built in memory and not saved; opening it needs only the row's data.
        var row = new WarrantyRow(new WarrantyDto { Kind = WarrantyKind.Decennale, From = DateTime.Today, Until = DateTime.Today.AddYears(10), ReceptionNumber = "PVR-1", IsActive = true }, "Résidence");
        var (record, _) = await PanelAsync<WarrantyOverviewViewModel>(() => registry.OpenCommand.Execute(row).ToTask());

        // The view locator converter maps the record's view model to a view, and the assertion
        // requires an IViewFor of WarrantyOverviewViewModel.
        var view = new ViewLocatorConverter().Convert(record, typeof(object), null, CultureInfo.InvariantCulture);
        SlidingContentService.Instance.CloseSlidingContent(record);
        new Window { Content = Assert.IsAssignableFrom<ReactiveUI.IViewFor<WarrantyOverviewViewModel>>(view) }.Show();
    }

    // A document uploaded through the client record's panel opens from its Documents tab's ⋮ → Ouvrir
    [AvaloniaFact]
    public async Task A_client_document_opens_from_its_row_menu()
    {
        await SignedInAsync();
        // The phone number is randomised, so repeated runs capture distinct leads, and capturing
        // returns the new client's id.
        var client = await ApplicationServiceProvider.CreatePerCallService<ILeadIntakeAppService>().CaptureAsync(new IncomingLeadDto
        {
            FirstName = "Rania", LastName = "Bail", Phone = "05" + Random.Shared.Next(10000000, 99999999),
        });
        var (detail, _) = await PanelAsync<ClientOverviewViewModel>(() =>
            ApplicationServiceProvider.ResolveService<IEntityUi>().OpenDetailAsync(new EntityRef("client", client.ClientId)));
        await Until(() => detail.DocumentTabVm is { IsLoaded: true });
        // The upload panel gets a file name and bytes and is saved. Its task is awaited before the
        // detail panel closes, and the Documents tab must then list exactly one document.
        var (upload, uploading) = await PanelAsync<AddEditDocumentViewModel>(() => detail.UploadDocumentCommand.Execute().ToTask());
        var content = Guid.NewGuid().ToByteArray();
        upload.UseFile("bail.txt", content);
        await upload.SaveCommand.Execute();
        await uploading;
        SlidingContentService.Instance.CloseSlidingContent(detail);
        await Until(() => detail.DocumentTabVm.DocumentsList.Count == 1);

        // The opener is in place before the click, so it catches the file behind Open, whose bytes
        // must equal the uploaded GUID bytes.
        using var opener = new DocumentsPlatformJobTests.Opener();
        await ClickRowMenuAsync(new ClientDocumentTab { DataContext = detail.DocumentTabVm }, "Open");
        var opened = await opener.LastAsync();
        Assert.Equal(content, await System.IO.File.ReadAllBytesAsync(opened));
    }

    // The name typed in the panel, then a new one, show in Paramètres → Documents and on the Documents page
    [AvaloniaFact]
    public async Task A_renamed_document_shows_its_new_name_in_both_lists()
    {
        var master = await SignedInAsync();
        var key = Guid.NewGuid().ToString("N")[..6];
        var settings = New<DocumentsTabViewModel>();
        await Until(() => settings.IsLoaded);
        var (upload, uploading) = await PanelAsync<AddEditDocumentViewModel>(() => settings.UploadDocumentCommand.Execute().ToTask());
        upload.UseFile("reglement.txt", [1]);
        // The typed name replaces the file's stem and keeps the chosen file's .txt extension, so
        // the row shows Règlement plus the key plus .txt.
        upload.DocumentName = "Règlement " + key;
        await upload.SaveCommand.Execute();
        await uploading;
        // upload.Saved holds the stored document after saving, and its Id finds the new row in the
        // settings list.
        var row = settings.FileList.Single(file => file.Id == upload.Saved.Id);
        Assert.Equal("Règlement " + key + ".txt", row.FileName);

        var (edit, editing) = await PanelAsync<AddEditDocumentViewModel>(() => settings.EditDocumentCommand.Execute(row).ToTask());
        edit.DocumentName = "Plan de masse " + key;
        await edit.SaveCommand.Execute();
        await editing;
        // After the rename, the settings list shows the new name, and so does a new Documents page
        // searched by the key.
        Assert.Equal("Plan de masse " + key + ".txt", settings.FileList.Single(file => file.Id == row.Id).FileName);
        var library = New<DocumentsViewModel>(master);
        await Until(() => library.IsLoaded);
        library.SearchText = key;
        await Until(() => library.Documents.Count == 1);
        Assert.Equal("Plan de masse " + key + ".txt", library.Documents[0].FileName);
    }
}
