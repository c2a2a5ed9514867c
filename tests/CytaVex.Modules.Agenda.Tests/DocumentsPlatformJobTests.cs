/*
 * Headless Avalonia tests that drive the documents library, preview, file repatriation, warranty
 * registry, global search, client statement, large-file storage and entity assignment. They work
 * through view models and services from the application's provider, after the sign-in helpers
 * imported from AgendaJobTests. Helpers stand in for the desktop: PanelAsync catches the sliding
 * panel a command opens, Opener puts a logging xdg-open script first on PATH, and
 * WithMainWindowAsync installs a desktop lifetime whose main window owns dialogs. SaveDialog and
 * the Answer proxy make the storage provider's save picker return a chosen path. Tests that change
 * PATH, HOME or the company's shared folder restore them in finally blocks.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Platform;
using Avalonia.Headless.XUnit;
using Avalonia.Platform.Storage;
using CytaVex.Apps.Module.Clients.ViewModels;
using CytaVex.Apps.Module.Crm.ViewModels;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.Tests;
using CytaVex.Carriers;
using CytaVex.Chantier;
using CytaVex.Collaboration;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Domain;
using CytaVex.Files;
using CytaVex.Modularity;
using CytaVex.Modules.Chantier.ViewModels;
using CytaVex.Modules.Documents.ViewModels;
using CytaVex.Modules.Settings.ViewModels.Tabs.CompanySettings;
using CytaVex.Print.Documents;
using Microsoft.Extensions.DependencyInjection;
using static CytaVex.Modules.Agenda.Tests.AgendaJobTests;
using StoredFile = CytaVex.Files.File;

namespace CytaVex.Modules.Agenda.Tests;

/// <summary>
/// Jobs of the documents module and the platform services the modules call,
/// through the view models and services as the program joins them.
/// </summary>
public class DocumentsPlatformJobTests
{
    /// <summary>
    /// Each read of Files asks the provider for a new per-call service, so calls never share one
    /// instance.
    /// </summary>
    private static IFilesService Files => ApplicationServiceProvider.CreatePerCallService<IFilesService>();

    /// <summary>
    /// Adds the first six hex digits of a new Guid, for example "Devis" becomes "Devis 3fa85f", so
    /// searches only match this run's rows in the shared database.
    /// </summary>
    private static string Unique(string text) => text + " " + Guid.NewGuid().ToString("N")[..6];

    private static string TempFolder()
    {
        // Each call makes a new folder, so files written by different tests or steps never meet.
        var folder = Path.Combine(Path.GetTempPath(), "cytavex-docs-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// Runs <paramref name="start"/> and hands over the sliding panel it opens, with the run itself; waits for the
    /// panel, not for the run's end (a click ends before the command it starts opens its panel), unless the run fails.
    /// </summary>
    internal static async Task<(T Panel, Task Opening)> PanelAsync<T>(Func<Task> start)
    {
        object shown = null;
        // Records the ContentVm of each panel opened while subscribed; when several open, the last
        // one wins.
        EventHandler<SlidingContent> seen = (_, content) => shown = content.ContentVm;
        // The handler is attached before start runs, so a panel opened synchronously inside the
        // command is still seen.
        SlidingContentService.Instance.OpenSlidingContentEvent += seen;
        try
        {
            var opening = start();
            // The wait also ends if the run faults; shown then stays null and Assert.IsType fails
            // instead of waiting forever.
            await Until(() => shown is not null || opening.IsFaulted);
            return (Assert.IsType<T>(shown), opening);
        }
        finally
        {
            // Detached even on failure, so later panels are not recorded by a finished call's
            // handler.
            SlidingContentService.Instance.OpenSlidingContentEvent -= seen;
        }
    }

    /// <summary>The company's shared folder, set straight in its row; the previous value is returned.</summary>
    private static string SetSharedFolder(string path)
    {
        using var scope = ShellSession.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<CytaVex.EntityFrameworkCore.PlatformDbContext>();
        var companyId = scope.ServiceProvider.GetRequiredService<ICurrentCompany>().CompanyId;
        // Single throws if the current company's row is missing; the value is written straight to
        // the row, without going through the settings screen.
        var company = db.Set<CytaVex.Company.Company>().Single(c => c.Id == companyId);
        var before = company.SharedFileStoragePath;
        company.SharedFileStoragePath = path;
        db.SaveChanges();
        return before;
    }

    /// <summary>
    /// The null-forgiving Value throws when no company is current, so this is only read after a
    /// sign-in.
    /// </summary>
    private static Guid CompanyId => ApplicationServiceProvider.ResolveService<ICurrentCompany>().CompanyId!.Value;

    /// <summary>Shows a screen with its rows in a window, which fails when one of its bindings cannot resolve.</summary>
    private static void Show(Control screen)
    {
        var window = new Window { Content = screen };
        window.Show();
        // RunJobs drains the dispatcher queue, so layout and bindings run while the window is
        // open, before Close.
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        window.Close();
    }

    /// <summary>A PDF made by the program's own converter, one page per paragraph.</summary>
    private static async Task<byte[]> PdfAsync(params string[] pages)
    {
        var folder = TempFolder();
        var html = Path.Combine(folder, "pages.html");
        // With pages ["a","b"] this writes <p style="page-break-after:always">a</p><p
        // style="">b</p>; the last paragraph has no break, which leaves no blank trailing page.
        await System.IO.File.WriteAllTextAsync(html, string.Concat(pages.Select((text, i) =>
            $"<p style=\"{(i < pages.Length - 1 ? "page-break-after:always" : "")}\">{text}</p>")));
        // The converter returns the PDF's path; the null check catches a conversion that produced
        // nothing.
        var pdf = await ApplicationServiceProvider.ResolveService<IDocumentPdf>().FromHtmlFileAsync(html, Path.Combine(folder, "pages.pdf"));
        Assert.NotNull(pdf);
        return await System.IO.File.ReadAllBytesAsync(pdf);
    }

    /// <summary>
    /// The desktop's opener (xdg-open), for the time of a test a script at the head of PATH that
    /// notes what the program asked it to open.
    /// </summary>
    internal sealed class Opener : IDisposable
    {
        /// <summary>
        /// PATH is captured at construction and put back by Dispose.
        /// </summary>
        private readonly string _path = Environment.GetEnvironmentVariable("PATH");
        private readonly string _log;

        public Opener()
        {
            var folder = TempFolder();
            _log = Path.Combine(folder, "opened");
            var script = Path.Combine(folder, "xdg-open");
            // The script appends its first argument, the path or URI it was asked to open, as one
            // line of the log.
            System.IO.File.WriteAllText(script, $"#!/bin/sh\necho \"$1\" >> '{_log}'\n");
            // Unix file modes make the script executable; File.SetUnixFileMode is not supported on
            // Windows, so these tests need a Unix host.
            System.IO.File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            // Prepending the folder makes this script the xdg-open found first.
            Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + _path);
        }

        /// <summary>
        /// Number of log lines already handed out by LastAsync.
        /// </summary>
        private int _seen;

        /// <summary>What the program asked to open since the last call.</summary>
        public async Task<string> LastAsync()
        {
            // Waits for a line beyond _seen. For example, after two openings _seen is 2, so the
            // next call waits for a third line. If two new lines appear at once, only the last is
            // returned.
            await Until(() => System.IO.File.Exists(_log) && System.IO.File.ReadAllLines(_log).Length > _seen);
            var lines = System.IO.File.ReadAllLines(_log);
            _seen = lines.Length;
            return lines[^1];
        }

        /// <summary>
        /// Restores PATH to its value from before the constructor ran.
        /// </summary>
        public void Dispose() => Environment.SetEnvironmentVariable("PATH", _path);
    }

    /// <summary>
    /// The program's main window as the desktop start sets it (dialogs are owned by it), with a
    /// file dialog whose "save" answers <paramref name="saveAs"/>.
    /// </summary>
    private static async Task WithMainWindowAsync(Func<Window, Task> run, string saveAs = null)
    {
        // The locator's binding members are left out of Avalonia's reference assemblies.
        ((dynamic)typeof(Avalonia.AvaloniaLocator).GetProperty("CurrentMutable")!.GetValue(null)).Bind<IStorageProviderFactory>().ToConstant((IStorageProviderFactory)new SaveDialog(saveAs));
        // The current lifetime is kept so the finally block can put it back.
        var app = Avalonia.Application.Current!;
        var before = app.ApplicationLifetime;
        var main = new Window();
        // The main window is shown before it becomes the lifetime's MainWindow, so dialogs that
        // look it up get an open owner.
        main.Show();
        // The headless start sets no lifetime and refuses one afterwards, so its field is set.
        var lifetime = typeof(Avalonia.Application).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Single(field => field.FieldType == typeof(IApplicationLifetime));
        // The lifetime is found as the only non-public instance field of type
        // IApplicationLifetime; Single throws if Avalonia has none or several.
        lifetime.SetValue(app, new ClassicDesktopStyleApplicationLifetime { MainWindow = main });
        try
        {
            await run(main);
        }
        finally
        {
            // Restoring in finally keeps a failed run from leaving this window as the
            // application's main window.
            lifetime.SetValue(app, before);
            main.Close();
        }
    }

    /// <summary>
    /// A null path makes CanSave false and leaves the save picker unanswered, which yields a null
    /// file.
    /// </summary>
    private sealed class SaveDialog(string path) : IStorageProviderFactory
    {
        /// <summary>
        /// Members are matched by their CLR names, so getters appear as get_CanSave, get_Name and
        /// get_Path. OpenWriteAsync creates or overwrites the file at path. Every other member
        /// answers null, which Answer turns into a default or completed task.
        /// </summary>
        public IStorageProvider CreateProvider(TopLevel topLevel) => Answering<IStorageProvider>((name, _) => name switch
        {
            "get_CanSave" => path is not null,
            "SaveFilePickerAsync" when path is not null => Answering<IStorageFile>((member, _) => member switch
            {
                "get_Name" => Path.GetFileName(path),
                "get_Path" => new Uri(path),
                "OpenWriteAsync" => System.IO.File.Create(path),
                _ => null
            }),
            _ => null
        });
    }

    /// <summary>
    /// An Avalonia storage interface (which user code may not implement at compile time) answered
    /// member by member; a Task-returning member gets its answer wrapped.
    /// </summary>
    private static T Answering<T>(Func<string, object[], object> answer)
    {
        // DispatchProxy.Create needs Answer to be a public, non-sealed class with a parameterless
        // constructor; its On field is only set after the proxy exists.
        var proxy = System.Reflection.DispatchProxy.Create<T, Answer>();
        ((Answer)(object)proxy).On = answer;
        return proxy;
    }

    public class Answer : System.Reflection.DispatchProxy
    {
        internal Func<string, object[], object> On;

        protected override object Invoke(System.Reflection.MethodInfo method, object[] args)
        {
            // Every call on the proxy, getters included, reaches the answer function by method
            // name with its arguments.
            var value = On(method.Name, args);
            var type = method.ReturnType;
            // A Task<T> member gets Task.FromResult<T> built by reflection. For example,
            // SaveFilePickerAsync gets a completed Task holding the proxy storage file, and
            // OpenWriteAsync gets one holding the FileStream.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, [value]);
            // A plain Task member completes at once, whatever the answer was.
            if (type == typeof(Task)) return Task.CompletedTask;
            // A null answer for a value type becomes its default, for example false for a bool
            // getter, so unboxing null never fails; void is excluded because it has no instance.
            return value ?? (type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);
        }
    }

    // A document is uploaded through the library's form (which needs a file first), renamed, then deleted after the confirmation
    [AvaloniaFact]
    public async Task A_document_is_uploaded_renamed_and_deleted_from_the_library()
    {
        // The signed-in master view model is handed to screens that need it and, in the search
        // test, supplies the global search.
        var master = await SignedInAsync();
        var library = New<DocumentsViewModel>(master);
        await Until(() => library.IsLoaded);
        var name = Unique("Bail commercial");

        // PanelAsync returns as soon as the form opens; uploading finishes only after the form
        // saves and closes, so it is awaited after SaveCommand.
        var (upload, uploading) = await PanelAsync<AddEditDocumentViewModel>(() => library.UploadCommand.Execute().ToTask());
        upload.DocumentName = name;
        // FirstAsync reads the current CanExecute value: with a name but no file, save is
        // disabled.
        Assert.False(await upload.SaveCommand.CanExecute.FirstAsync());
        upload.UseFile(name + ".pdf", "%PDF-1.4 bail"u8.ToArray());
        upload.DocumentType = "Contract";
        await upload.SaveCommand.Execute();
        await uploading;
        // The unique name makes the search match only this upload, so exactly one row is expected.
        library.SearchText = name;
        await Until(() => library.Documents.Count == 1);
        var row = library.Documents[0];
        Assert.Equal("Contract", row.DocumentTypeKey);
        Assert.Equal("PDF", row.TypeDisplay);

        // EditCommand opens the same form type in edit mode, filled from the selected row.
        var (edit, editing) = await PanelAsync<AddEditDocumentViewModel>(() => library.EditCommand.Execute(row).ToTask());
        Assert.True(edit.IsEdit);
        edit.DocumentName = name + " signé";
        await edit.SaveCommand.Execute();
        await editing;
        // The list refreshes on its own after the save; the wait ends once the single row carries
        // the new name.
        await Until(() => library.Documents.Count == 1 && library.Documents[0].Dto.Name == name + " signé");

        // The delete asks for confirmation in a dialog owned by the main window, so it runs inside
        // WithMainWindowAsync.
        await WithMainWindowAsync(async main =>
        {
            // The command is started but not awaited, because it stays pending until the
            // confirmation dialog answers.
            var deleting = library.DeleteCommand.Execute(library.Documents[0]).ToTask();
            await Until(() => main.OwnedWindows.OfType<ConfirmationWindow>().Any());
            // Confirms through the dialog's view model command rather than a click.
            await ((ConfirmationViewModel)main.OwnedWindows.OfType<ConfirmationWindow>().Single().DataContext!).ConfirmCommand.Execute();
            await deleting;
        });
        await Until(() => library.Documents.Count == 0);
        // GetFile returning null shows that the stored file itself is gone, not only the library
        // row.
        Assert.Null(await Files.GetFile(row.Dto.Id));
    }

    // The module and type filters narrow the library, and "General" holds the documents of no module
    [AvaloniaFact]
    public async Task The_library_filters_by_module_and_type()
    {
        var master = await SignedInAsync();
        var key = Unique("Filtre");
        // A file created with no module is listed under the "General" module filter.
        await Files.CreateAsync(new StoredFile { Name = key + " libre", FileName = key + " libre.txt", FileKey = key + "1", Content = [1], Length = 1, ContentType = "text/plain" });
        // An archived file with module Company and type Kbis is the target of the later type
        // filter.
        await Files.ArchiveGeneratedAsync(key + "2", CytaVex.Enums.Module.Company, null, "Kbis", key + " société.pdf", [2], "application/pdf");
        var library = New<DocumentsViewModel>(master);
        await Until(() => library.IsLoaded);
        library.SearchText = key;
        // The unique key appears in both names, so the search alone shows two rows.
        await Until(() => library.Documents.Count == 2);

        library.SelectedModuleFilter = library.ModuleFilters.Single(option => option.Value == "General");
        await Until(() => library.Documents.Count == 1 && library.Documents[0].ModuleKey == "General");
        // Only the module filter is set, so one filter counts as active.
        Assert.Equal(1, library.ActiveFilterCount);

        // Resetting clears the module filter before the type filter is chosen, so the two do not
        // combine.
        await library.ResetFiltersCommand.Execute();
        library.SelectedTypeFilter = library.TypeFilters.Single(option => option.Value == "Kbis");
        await Until(() => library.Documents.Count == 1 && library.Documents[0].ModuleKey == "Company");
        library.SelectedTypeFilter = library.TypeFilters.Single(option => option.Value == "None");
        // The "None" type option keeps documents with no type, which the row shows as "—".
        await Until(() => library.Documents.Count == 1 && library.Documents[0].DocumentTypeKey == "—");
    }

    // A PDF opened from the library is shown page by page, its earlier version reopens in the preview, and "open externally" hands the file to the desktop
    [AvaloniaFact]
    public async Task A_pdf_previews_page_by_page_and_its_earlier_version_reopens()
    {
        var master = await SignedInAsync();
        // Both archives use the same key, so the second becomes a new version of one document and
        // the library shows a single row.
        var key = "test/" + Guid.NewGuid();
        var name = Unique("Devis") + ".pdf";
        // The first version has one page; the current version has two.
        await Files.ArchiveGeneratedAsync(key, CytaVex.Enums.Module.Company, null, "Contract", name, await PdfAsync("Première version"), "application/pdf");
        await Files.ArchiveGeneratedAsync(key, CytaVex.Enums.Module.Company, null, "Contract", name, await PdfAsync("Page un", "Page deux"), "application/pdf");
        var library = New<DocumentsViewModel>(master);
        await Until(() => library.IsLoaded);
        library.SearchText = name;
        await Until(() => library.Documents.Count == 1);

        var (preview, previewing) = await PanelAsync<DocumentPreviewViewModel>(() => library.PreviewCommand.Execute(library.Documents[0]).ToTask());
        await Until(() => preview.IsLoaded);
        Assert.True(preview.IsPdf);
        // The preview opens the current version, so the page count is 2.
        Assert.Equal(2, preview.PageCount);
        Assert.True(preview.HasPages);
        Assert.NotNull(preview.Image);
        // At page index 0 there is no previous page. After one step the index is 1, the last of
        // two pages, so next is disabled.
        Assert.False(await preview.PreviousPageCommand.CanExecute.FirstAsync());
        await preview.NextPageCommand.Execute();
        Assert.Equal(1, preview.PageIndex);
        Assert.False(await preview.NextPageCommand.CanExecute.FirstAsync());

        Assert.True(preview.HasHistory);
        // Rendering the view makes a broken binding in the version list fail the test.
        Show(new CytaVex.Modules.Documents.Views.DocumentPreviewView { DataContext = preview, ViewModel = preview });
        // Versions are listed newest first, so only the first entry is current.
        Assert.Equal([true, false], preview.Versions.Select(v => v.IsCurrent));
        await preview.ShowVersionCommand.Execute(preview.Versions[1]);
        Assert.True(preview.IsShowingOldVersion);
        // The label comes from the localized VersionFormat filled with 1, the older version's
        // number.
        Assert.Equal(string.Format(LanguageLocalizer.Instance["VersionFormat"], 1), preview.ShownVersionLabel);
        Assert.Equal(1, preview.PageCount);
        // The old version has one page; with one page HasPages is false, while with two it was
        // true.
        Assert.False(preview.HasPages);

        // The opener is installed just before, so its log holds only the openings made from here
        // on.
        using var opener = new Opener();
        await preview.OpenExternallyCommand.Execute();
        var opened = await opener.LastAsync();
        // The old version is written to a file whose name ends in "(v1).pdf", and that file's
        // bytes match what the service stores for version 1.
        Assert.EndsWith("(v1).pdf", opened);
        Assert.Equal((await Files.ReadBytesAsync(preview.Versions[1].Id)).Content, await System.IO.File.ReadAllBytesAsync(opened));
        await preview.CloseCommand.Execute();
        // The preview panel's run ends only once it is closed.
        await previewing;
    }

    // A document whose bytes are on no reachable store, or that no preview reads, says so instead of a blank pane
    [AvaloniaFact]
    public async Task The_preview_explains_what_it_cannot_show()
    {
        await SignedInAsync();
        // The file has no content and its Url points at a path that does not exist here, so the
        // preview gives the local-only hint.
        var elsewhere = await Files.CreateAsync(new StoredFile { Name = "Plan ailleurs", FileName = "plan.pdf", FileKey = Unique("k"), Url = "/nowhere/plan.pdf", Length = 10, ContentType = "application/pdf" });
        var preview = New<DocumentPreviewViewModel>(elsewhere.Id);
        await Until(() => preview.IsLoaded);
        Assert.True(preview.IsPreviewUnavailable);
        Assert.Equal(LanguageLocalizer.Instance["DocumentLocalOnlyHint"], preview.UnavailableHint);

        // The content type says PDF but the bytes do not parse, so IsPdf is false and the hint
        // says the file is unreadable.
        var broken = await Files.ArchiveGeneratedAsync(Unique("k"), CytaVex.Enums.Module.Company, null, "Contract", "abîmé.pdf", "not a pdf"u8.ToArray(), "application/pdf");
        preview = New<DocumentPreviewViewModel>(broken.Id);
        await Until(() => preview.IsLoaded);
        Assert.False(preview.IsPdf);
        Assert.Equal(LanguageLocalizer.Instance["PreviewUnreadable"], preview.UnavailableHint);

        // A spreadsheet type has no preview at all, which gets a different hint from an unreadable
        // PDF.
        var sheet = await Files.ArchiveGeneratedAsync(Unique("k"), CytaVex.Enums.Module.Company, null, "Contract", "tableau.xlsx", [1, 2], "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
        preview = New<DocumentPreviewViewModel>(sheet.Id);
        await Until(() => preview.IsLoaded);
        Assert.Equal(LanguageLocalizer.Instance["PreviewUnavailableHint"], preview.UnavailableHint);
        await Files.DeleteFile(elsewhere.Id);
    }

    // Files left on the machine that deposited them are counted by the library and brought back to the shared folder; one found nowhere is declared lost, then found
    [AvaloniaFact]
    public async Task Files_stranded_on_this_machine_are_brought_back_to_the_shared_folder()
    {
        var master = await SignedInAsync();
        // A real file on this machine, which the next record points at through its Url.
        var local = Path.Combine(TempFolder(), "Constat.pdf");
        await System.IO.File.WriteAllBytesAsync(local, "%PDF-1.4 constat"u8.ToArray());
        var here = await Files.CreateAsync(new StoredFile { Name = Unique("Constat"), FileName = "Constat.pdf", FileKey = Unique("constat"), Url = local, Length = 16, ContentType = "application/pdf" });
        // This Url does not exist on this machine, so the record counts as stranded elsewhere.
        var away = await Files.CreateAsync(new StoredFile { Name = Unique("Relevé"), FileName = "Relevé.pdf", FileKey = Unique("releve"), Url = "/home/other-machine/Relevé.pdf", Length = 20, ContentType = "application/pdf" });

        var library = New<DocumentsViewModel>(master);
        // HasStranded becomes true once the library finds files kept on a workstation path.
        await Until(() => library.IsLoaded && library.HasStranded);

        var share = TempFolder();
        // The previous folder is kept so the finally block can restore it for later tests.
        var before = SetSharedFolder(null);
        try
        {
            var panel = New<RepatriateFilesViewModel>();
            await Until(() => panel.IsLoaded);
            var hereRow = panel.Files.Single(row => row.Id == here.Id);
            Assert.True(hereRow.IsOnThisMachine);
            Assert.False(panel.Files.Single(row => row.Id == away.Id).IsOnThisMachine);
            // Rendering the panel makes its bindings fail loudly if any cannot resolve.
            Show(new CytaVex.Modules.Documents.Views.RepatriateFilesView { DataContext = panel, ViewModel = panel });

            // Without a shared folder nothing can be moved, and the panel says why.
            await panel.RepatriateCommand.Execute(hereRow);
            // With no shared folder, the command reports the localized not-configured message
            // instead of moving the file.
            Assert.Equal(LanguageLocalizer.Instance["SharedStorageNotConfigured"], panel.Error);

            // The panel was created before the folder was set, yet the moves below succeed, so the
            // setting is read when the command runs.
            SetSharedFolder(share);
            // Marking the other machine's file lost moves it to the Lost list, so the bulk move
            // below does not try it.
            await panel.MarkLostCommand.Execute(panel.Files.Single(row => row.Id == away.Id));
            Assert.Contains(panel.Lost, row => row.Id == away.Id);
            await panel.RepatriateAllCommand.Execute();
            Assert.Empty(panel.Error);
            Assert.DoesNotContain(panel.Files, row => row.Id == here.Id);
            // The report starts with the one-file message filled with 1, because only the local
            // file was moved.
            Assert.StartsWith(string.Format(LanguageLocalizer.Instance["FilesRepatriatedOne"], 1), panel.Report);

            // Moved files go into a subfolder named after the company Guid in "N" form;
            // Assert.Single checks that exactly one file landed there.
            var stored = Directory.GetFiles(Path.Combine(share, CompanyId.ToString("N")));
            Assert.Equal("%PDF-1.4 constat"u8.ToArray(), await System.IO.File.ReadAllBytesAsync(Assert.Single(stored)));
            // Reading through the service now finds the bytes in the shared folder.
            Assert.Equal("%PDF-1.4 constat"u8.ToArray(), await Files.GetContentAsync(here.Id));

            // Marking the file found puts it back among the files to bring back.
            await panel.MarkFoundCommand.Execute(panel.Lost.Single(row => row.Id == away.Id));
            Assert.Contains(panel.Files, row => row.Id == away.Id);
            Assert.DoesNotContain(panel.Lost, row => row.Id == away.Id);
        }
        finally
        {
            SetSharedFolder(before);
            await Files.DeleteFile(away.Id);
        }
    }

    // A stranded file deleted from another workstation while the panel is open: marking it lost says so and the list drops it
    [AvaloniaFact]
    public async Task Marking_lost_a_file_deleted_elsewhere_shows_the_error_and_refreshes_the_list()
    {
        await SignedInAsync();
        var gone = await Files.CreateAsync(new StoredFile { Name = Unique("Devis"), FileName = "Devis.pdf", FileKey = Unique("devis"), Url = "/home/other-machine/Devis.pdf", Length = 12, ContentType = "application/pdf" });
        var panel = New<RepatriateFilesViewModel>();
        await Until(() => panel.IsLoaded);
        var row = panel.Files.Single(file => file.Id == gone.Id);

        // The record is deleted behind the open panel, as another workstation would delete it.
        await Files.DeleteFile(gone.Id);
        await panel.MarkLostCommand.Execute(row);

        // The failed mark shows an error and reloads the lists, so the deleted record is in
        // neither of them.
        Assert.NotEmpty(panel.Error);
        Assert.DoesNotContain(panel.Files, file => file.Id == gone.Id);
        Assert.DoesNotContain(panel.Lost, file => file.Id == gone.Id);
    }

    // A file held open elsewhere on this machine stays where it is, and the others are still brought back
    [AvaloniaFact]
    public async Task A_locked_file_does_not_stop_the_others_from_being_brought_back()
    {
        await SignedInAsync();
        var folder = TempFolder();
        var (lockedPath, freePath) = (Path.Combine(folder, "Bail.pdf"), Path.Combine(folder, "Plan.pdf"));
        await System.IO.File.WriteAllBytesAsync(lockedPath, "%PDF-1.4 bail"u8.ToArray());
        await System.IO.File.WriteAllBytesAsync(freePath, "%PDF-1.4 plan"u8.ToArray());
        var locked = await Files.CreateAsync(new StoredFile { Name = Unique("Bail"), FileName = "Bail.pdf", FileKey = Unique("bail"), Url = lockedPath, Length = 13, ContentType = "application/pdf" });
        var free = await Files.CreateAsync(new StoredFile { Name = Unique("Plan"), FileName = "Plan.pdf", FileKey = Unique("plan"), Url = freePath, Length = 13, ContentType = "application/pdf" });

        // The shared folder is set up front, so the bulk move can run at once.
        var before = SetSharedFolder(TempFolder());
        try
        {
            var panel = New<RepatriateFilesViewModel>();
            await Until(() => panel.IsLoaded);
            // FileShare.None keeps Bail.pdf from being opened while the bulk move runs; the stream
            // is closed right after the command.
            using (new FileStream(lockedPath, FileMode.Open, FileAccess.Read, FileShare.None))
                await panel.RepatriateAllCommand.Execute();

            // The locked file raises no panel error; it just stays in the list while Plan.pdf
            // moves.
            Assert.Empty(panel.Error);
            Assert.Contains(panel.Files, row => row.Id == locked.Id);
            Assert.DoesNotContain(panel.Files, row => row.Id == free.Id);
            Assert.Equal("%PDF-1.4 plan"u8.ToArray(), await Files.GetContentAsync(free.Id));
        }
        finally
        {
            SetSharedFolder(before);
            await Files.DeleteFile(locked.Id);
        }
    }

    // The registry lists each kind of warranty of the signed provisional receptions, filters them and exports what it shows; the archived act and the stored report open, a report no longer stored is announced
    [AvaloniaFact]
    public async Task The_warranty_registry_filters_exports_and_opens_the_archive()
    {
        var master = await SignedInAsync();
        var site = New<AddEditConstructionSiteViewModel>();
        site.Name = Unique("Résidence Garanties");
        await site.ConfirmCommand.Execute();
        var carrier = new CarrierRef("site", site.Created!.Id);
        var receptions = ApplicationServiceProvider.CreatePerCallService<IReceptionAppService>();
        // Only Lot B's reception points at this stored report. Lot A gets a random Guid, so its
        // report is found nowhere.
        var pv = await Files.ArchiveGeneratedAsync(Unique("pv"), CytaVex.Enums.Module.Company, null, "Pv", "PV de réception.pdf", "%PDF-1.4 pv"u8.ToArray(), "application/pdf");
        // The report of lot A is no longer stored.
        foreach (var (scope, date, pvId) in new[] { ("Lot A", DateTime.Today.AddYears(-3), Guid.NewGuid()), ("Lot B", DateTime.Today, pv.Id) })
        {
            // Lot A is dated three years back so that some of its warranties have run out.
            var draft = await receptions.SaveDraftAsync(new SaveReceptionDto { Carrier = carrier, Kind = ReceptionKind.Provisional, Scope = scope, Date = date, PvId = pvId });
            // Each draft is signed, since the registry lists signed provisional receptions.
            await receptions.SignAsync(draft.Id);
        }

        var registry = New<WarrantiesViewModel>(master);
        await Until(() => registry.IsLoaded);
        registry.SelectedCarrierFilter = registry.CarrierFilters.Single(option => option.Value == site.Name);
        // Two receptions give six rows, three warranty kinds each.
        await Until(() => registry.Warranties.Count == 6);
        registry.SelectedStatusFilter = registry.StatusFilters.Single(option => option.Value == "Expired");
        // Two rows are expired, both from Lot A: after three years two of its three warranties
        // have ended, while its Decennale is still active.
        await Until(() => registry.Warranties.Count == 2);
        Assert.All(registry.Warranties, row => Assert.Equal("Lot A", row.ScopeText));
        // The first status option clears the status filter; with the carrier and kind filters
        // left, the active count below is 2.
        registry.SelectedStatusFilter = registry.StatusFilters[0];
        registry.SelectedKindFilter = registry.KindFilters.Single(option => option.Value == nameof(WarrantyKind.Decennale));
        // Both receptions' Decennale warranties are active, including Lot A's from three years
        // ago.
        await Until(() => registry.Warranties.Count == 2 && registry.Warranties.All(row => row.Dto.IsActive));
        Assert.Equal(2, registry.ActiveFilterCount);
        registry.Search = registry.Warranties[0].ReceptionNumber;
        // The reception number is searched, so only one of the two rows remains.
        await Until(() => registry.Warranties.Count == 1);
        Show(new CytaVex.Modules.Documents.Views.WarrantiesPage { DataContext = registry, ViewModel = registry });

        var csv = Path.Combine(TempFolder(), "garanties.csv");
        // The save dialog answers with the csv path; a main window is installed so the export can
        // reach a storage provider.
        await WithMainWindowAsync(async _ => await registry.ExportCommand.Execute(), csv);
        var lines = await System.IO.File.ReadAllLinesAsync(csv);
        // TrimStart removes a UTF-8 byte order mark the export may put before the header.
        Assert.Equal("Porteur;Garantie;Perimetre;Du;Au;Acte;Statut", lines[0].TrimStart('\uFEFF'));
        // The export holds only the single row shown after the search, under the header.
        var line = Assert.Single(lines.Skip(1));
        Assert.StartsWith(site.Name + ";" + registry.Warranties[0].KindLabel + ";", line);
        Assert.Contains(";" + registry.Warranties[0].ReceptionNumber + ";", line);

        using var opener = new Opener();
        await registry.OpenArchiveCommand.Execute(registry.Warranties[0]);
        // Opening the archive hands the act's ArchivePath to the desktop, and that file exists.
        Assert.Equal(registry.Warranties[0].Dto.ArchivePath, await opener.LastAsync());
        Assert.True(System.IO.File.Exists(registry.Warranties[0].Dto.ArchivePath));

        registry.Search = "";
        // With the search cleared and the Decennale filter still on, one row per lot is shown.
        await Until(() => registry.Warranties.Count == 2);
        await registry.OpenPvCommand.Execute(registry.Warranties.Single(row => row.ScopeText == "Lot B"));
        // Lot B's stored report is written out to a file whose bytes match the archived PV.
        Assert.Equal("%PDF-1.4 pv"u8.ToArray(), await System.IO.File.ReadAllBytesAsync(await opener.LastAsync()));
        await WithMainWindowAsync(async main =>
        {
            // Lot A's report is not stored, so the command shows an alert owned by the main window
            // and finishes only once the alert closes.
            var opening = registry.OpenPvCommand.Execute(registry.Warranties.Single(row => row.ScopeText == "Lot A")).ToTask();
            await Until(() => main.OwnedWindows.OfType<AlertWindow>().Any());
            var alert = main.OwnedWindows.OfType<AlertWindow>().Single();
            Assert.Equal(LanguageLocalizer.Instance["WarrantyPvUnavailable"], ((AlertWindowViewModel)alert.DataContext!).Message);
            alert.Close();
            await opening;
        });
    }

    // A deal found by the global search opens its detail through the module that shows deals; an unknown record opens nothing
    [AvaloniaFact]
    public async Task A_deal_found_by_the_global_search_opens_its_detail()
    {
        var master = await SignedInAsync();
        var title = Unique("Villa Hydra");
        // A random eight-digit number gives each run its own phone, so captures from earlier runs
        // do not get in the way.
        var client = await ApplicationServiceProvider.CreatePerCallService<ILeadIntakeAppService>().CaptureAsync(new IncomingLeadDto
        {
            FirstName = "Samia", LastName = "Recherche", Phone = "05" + Random.Shared.Next(10000000, 99999999),
        });
        var deal = await ApplicationServiceProvider.CreatePerCallService<IDealAppService>().SaveAsync(new SaveDealDto { ClientId = client.ClientId, Title = title });

        master.SearchVm.SearchText = title;
        // Results arrive asynchronously, so the wait lasts until the Deals category appears.
        await Until(() => master.SearchVm.FilteredSearchResults.Any(item => item.Category == "Deals"));
        var found = master.SearchVm.FilteredSearchResults.Single(item => item.Category == "Deals");
        // Clicking the result opens the deal's detail as a sliding panel; the opening task is not
        // needed here.
        var (detail, _) = await PanelAsync<DealOverviewViewModel>(() => master.SearchVm.SearchResultClickedCommand.Execute(found).ToTask());
        SlidingContentService.Instance.CloseSlidingContent(detail);
        // The search box is cleared after a result is opened.
        Assert.Equal(string.Empty, master.SearchVm.SearchText);

        var ui = ApplicationServiceProvider.ResolveService<IEntityUi>();
        Assert.True(ui.CanOpen("deal"));
        // A known kind with an unknown id opens nothing and returns null.
        Assert.Null(await ui.OpenDetailAsync(new EntityRef("deal", Guid.NewGuid())));
        Assert.False(ui.CanOpen("nothing"));
        // An unknown kind throws InvalidOperationException rather than returning null.
        await Assert.ThrowsAsync<InvalidOperationException>(() => ui.OpenDetailAsync(new EntityRef("nothing", deal.Id)));
    }

    // The client statement, printed from the client's detail, becomes a PDF that opens in the desktop's viewer
    [AvaloniaFact]
    public async Task A_client_statement_is_printed_to_a_pdf_that_opens_in_the_viewer()
    {
        await SignedInAsync();
        var client = await ApplicationServiceProvider.CreatePerCallService<ILeadIntakeAppService>().CaptureAsync(new IncomingLeadDto
        {
            FirstName = "Karim", LastName = Unique("Relevé"), Phone = "05" + Random.Shared.Next(10000000, 99999999),
        });
        var home = Environment.GetEnvironmentVariable("HOME");
        // HOME points at a temp folder, so the documents folder below, and the statement written
        // into it, resolve under it.
        Environment.SetEnvironmentVariable("HOME", TempFolder());
        try
        {
            using var opener = new Opener();
            var (detail, _) = await PanelAsync<ClientOverviewViewModel>(() =>
                ApplicationServiceProvider.ResolveService<IEntityUi>().OpenDetailAsync(new EntityRef("client", client.ClientId)));
            await detail.StatementCommand.Execute();
            SlidingContentService.Instance.CloseSlidingContent(detail);

            // The statement's PDF path is the one handed to the desktop's opener.
            var pdf = await opener.LastAsync();
            Assert.Equal(".pdf", Path.GetExtension(pdf));
            // GetFolderPath is called with Create, so the expected folder is worked out under the
            // temporary HOME.
            Assert.StartsWith(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create), "CytaVexDocuments", "Documents"), pdf);
            // The first four bytes of a PDF file are "%PDF".
            Assert.Equal("%PDF"u8.ToArray(), (await System.IO.File.ReadAllBytesAsync(pdf))[..4]);
            // The HTML the PDF was made from is kept beside it, with the same name.
            Assert.True(System.IO.File.Exists(Path.ChangeExtension(pdf, ".html")));
        }
        finally
        {
            // HOME is restored even when an assertion fails.
            Environment.SetEnvironmentVariable("HOME", home);
        }
    }

    // A file above the inline limit, uploaded in the library, is refused while no shared folder is set, then kept in the folder the company settings point at and read back from it; not when the setting points where nothing can be written
    [AvaloniaFact]
    public async Task A_large_upload_is_kept_in_the_shared_folder_set_in_the_settings()
    {
        var master = await SignedInAsync();
        var share = TempFolder();
        // Starting with no shared folder is what makes the first large upload get refused.
        var before = SetSharedFolder(null);
        try
        {
            var settings = New<CompanySettingsTabViewModel>();
            await Until(() => settings.IsLoaded);
            // The settings screen reports that no shared folder is set.
            Assert.Equal(LanguageLocalizer.Instance["SharedStorageNotSet"], settings.SharedStorageText);

            var library = New<DocumentsViewModel>(master);
            await Until(() => library.IsLoaded);
            var name = Unique("Maquette");
            // One byte over the inline limit forces the upload out of the database row; the first
            // four bytes are set to "%PDF".
            var large = new byte[LargeFileStorage.InlineLimitBytes + 1];
            "%PDF"u8.CopyTo(large);
            var (upload, uploading) = await PanelAsync<AddEditDocumentViewModel>(() => library.UploadCommand.Execute().ToTask());
            upload.UseFile(name + ".pdf", large);
            await upload.SaveCommand.Execute();
            // Without a shared folder the save fails with the not-configured message and the form
            // stays open.
            Assert.Equal(LanguageLocalizer.Instance["SharedStorageNotConfigured"], upload.Error);
            // Cancelling closes the form, so uploading completes.
            await upload.CancelCommand.Execute();
            await uploading;

            settings.CompanySettingDto.SharedFileStoragePath = share;
            // A blank address is filled in before saving; SaveMessage is passed to the assertion
            // so a refused save shows why.
            if (string.IsNullOrWhiteSpace(settings.CompanySettingDto.Address)) settings.CompanySettingDto.Address = "12 rue des Oliviers";
            await settings.UpdateCommand.Execute();
            Assert.False(settings.IsSaveMessageAnError, settings.SaveMessage);
            await settings.CheckSharedStorageCommand.Execute();
            // The check finds the new folder writable and reports it ready.
            Assert.Equal(LanguageLocalizer.Instance["SharedStorageReady"], settings.SharedStorageText);
            Assert.False(settings.IsSharedStorageInTrouble);

            (upload, uploading) = await PanelAsync<AddEditDocumentViewModel>(() => library.UploadCommand.Execute().ToTask());
            upload.UseFile(name + ".pdf", large);
            await upload.SaveCommand.Execute();
            await uploading;
            var kept = await Files.GetFile(upload.Saved.Id);
            // The content is not kept inline, yet Length still records the full size.
            Assert.Null(kept.Content);
            Assert.Equal(large.Length, kept.Length);
            // StoragePath is relative to the shared folder.
            var stored = Path.Combine(share, kept.StoragePath);
            // The file lands in the company's subfolder, share/<company Guid in N form>.
            Assert.Equal(Path.Combine(share, CompanyId.ToString("N")), Path.GetDirectoryName(stored));
            Assert.Equal(".pdf", Path.GetExtension(stored));
            Assert.Equal(large.Length, new FileInfo(stored).Length);
            // Reading through the service returns the same bytes from the shared folder.
            Assert.Equal(large, await Files.GetContentAsync(kept.Id));

            settings = New<CompanySettingsTabViewModel>();
            await Until(() => settings.IsLoaded);
            // A folder under /proc cannot be written, so the check reports trouble after saving.
            settings.CompanySettingDto.SharedFileStoragePath = "/proc/cytavex-share";
            await settings.UpdateCommand.Execute();
            await settings.CheckSharedStorageCommand.Execute();
            Assert.True(settings.IsSharedStorageInTrouble);
            // The stored path is now resolved against the new setting, so the kept file's bytes
            // come back Unreachable.
            Assert.Equal(StoredBytesState.Unreachable, (await Files.ReadBytesAsync(kept.Id)).State);
        }
        finally
        {
            // The original folder is put back even if a step above failed.
            SetSharedFolder(before);
        }
    }

    [Fact]
    public void A_stored_file_is_named_in_the_company_folder_after_its_key_and_its_content_type()
    {
        var company = Guid.NewGuid();
        // For company C, key "bail/2026:v2" and application/pdf, the path is C in N form /
        // "bail2026:v2-" + 32 hex digits + ".pdf". The slash is dropped, the colon kept, and the
        // hex part differs on each call.
        var path = LargeFileStorage.RelativePathFor(company, "bail/2026:v2", "application/pdf");
        Assert.Equal(company.ToString("N"), Path.GetDirectoryName(path));
        Assert.Matches("^bail2026:v2-[0-9a-f]{32}\\.pdf$", Path.GetFileName(path));
        Assert.NotEqual(path, LargeFileStorage.RelativePathFor(company, "bail/2026:v2", "application/pdf"));
        // A bare "pdf" content type still gives a .pdf extension.
        Assert.EndsWith(".pdf", LargeFileStorage.RelativePathFor(company, "bail", "pdf"));
        // A key made only of slashes leaves nothing, so 32 hex digits stand in for it; a null
        // content type adds no extension.
        Assert.Matches("^[0-9a-f]{32}-[0-9a-f]{32}$", Path.GetFileName(LargeFileStorage.RelativePathFor(company, "///", null)));
    }

    // A client is assigned from its activity panel, its follow-up inherits that owner, a collaborator joins and both leave; a note mentions a user
    [AvaloniaFact]
    public async Task A_client_is_assigned_and_its_follow_up_inherits_the_owner()
    {
        await SignedInAsync();
        var client = await ApplicationServiceProvider.CreatePerCallService<ILeadIntakeAppService>().CaptureAsync(new IncomingLeadDto
        {
            FirstName = "Nadia", LastName = Unique("Suivi"), Phone = "05" + Random.Shared.Next(10000000, 99999999),
        });
        var party = PartyRef.Client(client.ClientId);
        // The host returns its own activity view model type, so the cast exposes the members used
        // below.
        var activity = (PartyActivityViewModel)ApplicationServiceProvider.ResolveService<IPartyActivityHost>().CreateActivityViewModel(party);
        await Until(() => activity.IsLoaded);
        // A newly captured client has no owner, shown with the localized "Unassigned" label.
        Assert.Equal(LanguageLocalizer.Instance["Unassigned"], activity.OwnerName);
        var admin = activity.AssignableUsers.Single(user => user.UserName == SignedIn.UserName);
        // Needs a second assignable user besides the signed-in one.
        var other = activity.AssignableUsers.First(user => user.Id != admin.Id);
        await activity.AssignOwnerCommand.Execute(admin);
        Assert.Equal(admin.FullName, activity.OwnerName);

        activity.ComposerType = InteractionType.Call;
        activity.ComposerSubject = "Rappel pour la visite";
        await activity.LogInteractionCommand.Execute();
        // The logged call is found in the party's timeline by its subject.
        var call = (await ApplicationServiceProvider.CreatePerCallService<IPartyInteractionAppService>().GetTimelineAsync(party))
            .Single(entry => entry.Subject == "Rappel pour la visite");

        var assignments = ApplicationServiceProvider.CreatePerCallService<IEntityAssignmentService>();
        var clientRef = new EntityRef("client", client.ClientId);
        // The call's follow-up has no owner of its own, so its owner comes from the client, with
        // InheritedFrom set to the client.
        var inherited = await assignments.GetOwnershipAsync(new EntityRef("followup", call.Id));
        Assert.Equal(admin.Id, inherited.UserId);
        Assert.Equal(clientRef, inherited.InheritedFrom);

        await assignments.AddCollaboratorAsync(clientRef, other.Id);
        // Adding the current owner as a collaborator leaves it as owner; the list holds owner then
        // collaborator, in that order.
        await assignments.AddCollaboratorAsync(clientRef, admin.Id);
        Assert.Equal([(admin.Id, EntityAssignmentRole.Owner), (other.Id, EntityAssignmentRole.Collaborator)],
            (await assignments.GetForAsync(clientRef)).Select(a => (a.UserId, a.Role)));

        await assignments.RemoveAsync(clientRef, admin.Id);
        // Removing the owner leaves the follow-up with EntityOwnership.Nobody, since it only
        // inherited the owner.
        Assert.Equal(EntityOwnership.Nobody, await assignments.GetOwnershipAsync(new EntityRef("followup", call.Id)));
        await assignments.RemoveAsync(clientRef, other.Id);
        // After both users are removed, the client has no assignments.
        Assert.Empty(await assignments.GetForAsync(clientRef));

        // Comments and mentions: a note mentioning the signed-in user stays unread until its record is read.
        var comments = ApplicationServiceProvider.CreatePerCallService<IEntityCommentService>();
        // The note mentions the signed-in admin, so it counts as mine and shows among the unread
        // mentions.
        var note = await comments.AddAsync(clientRef, "Rappeler avant vendredi", [admin.Id]);
        Assert.True(note.IsMine);
        Assert.Contains(await comments.GetUnreadMentionsAsync(), c => c.Id == note.Id);
        // Marking the client's mentions read removes the note from the unread list; editing and
        // deleting then change the client's note list.
        await comments.MarkMentionsReadAsync(clientRef);
        Assert.DoesNotContain(await comments.GetUnreadMentionsAsync(), c => c.Id == note.Id);
        await comments.EditAsync(note.Id, "Rappeler lundi");
        Assert.Equal("Rappeler lundi", (await comments.GetForAsync(clientRef)).Single().Body);
        await comments.DeleteAsync(note.Id);
        Assert.Empty(await comments.GetForAsync(clientRef));
    }
}
