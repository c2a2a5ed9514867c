using Avalonia.Media.Imaging;
using CytaVex.Ai;
using CytaVex.Files;
using CytaVex.Files.Dtos;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;

namespace CytaVex.Modules.Documents.ViewModels;

/// <summary>
/// One stored version of the previewed document — drives the version dropdown that lets the
/// operator reopen an earlier copy.
/// </summary>
public sealed class DocumentVersionRow
{
    public required FileVersionDto Dto { get; init; }

    public Guid Id => Dto.Id;

    public bool IsCurrent => Dto.IsCurrent;

    /// <summary>"Version 2" — localized; "Current version" for the live copy.</summary>
    public string Label => Dto.IsCurrent
        ? LanguageLocalizer.Instance["CurrentVersion"]
        : string.Format(LanguageLocalizer.Instance["VersionFormat"], Dto.Version);

    /// <summary>"10/05/2026 14:32 · 2.3 Mo" — when the version was filed, and how heavy it is.</summary>
    public string Detail => Dto.FiledAt.ToString("dd/MM/yyyy HH:mm") + " · " + FileSize.Format(Dto.Length);
}

/// <summary>
/// In-app preview of a document. The operator reads a document without opening
/// another program: PDFs are rendered page by page through the page renderer
/// (<see cref="IPdfPageRenderer"/>), common images are decoded in place. A document outside
/// those two formats — or one whose bytes are not on this machine — shows a
/// readable message instead of a blank pane, and always offers "open externally".
/// </summary>
public class DocumentPreviewViewModel : LazyLoadedViewModelBase
{
    private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".webp" };

    private readonly IFilesService _files;
    private readonly Guid _fileId;
    private readonly IPdfPageRenderer? _renderer;
    private byte[]? _content;
    private Guid _shownId;

    public DocumentPreviewViewModel(IFilesService files, Guid fileId)
    {
        _files = files;
        _fileId = fileId;
        // Starts as the requested id so "open externally" has a target even before the first load
        // finishes.
        _shownId = fileId;
        _renderer = ResolveRenderer();

        PreviousPageCommand = ReactiveCommand.Create(() => ShowPage(PageIndex - 1),
            this.WhenAnyValue(x => x.PageIndex, index => index > 0));
        NextPageCommand = ReactiveCommand.Create(() => ShowPage(PageIndex + 1),
            this.WhenAnyValue(x => x.PageIndex, x => x.PageCount, (index, count) => index < count - 1));
        // Opens whichever version is on screen, which may be an older copy rather than the one
        // this preview was created for.
        OpenExternallyCommand = ReactiveCommand.CreateFromTask(async () => { await _files.OpenFileById(_shownId); });
        ShowVersionCommand = ReactiveCommand.CreateFromTask<DocumentVersionRow>(row => ShowVersionAsync(row.Id));
        OpenVersionCommand = ReactiveCommand.CreateFromTask<DocumentVersionRow>(async row => await _files.OpenFileById(row.Id));
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<DocumentPreviewViewModel>(null));
        BeginLoading();
    }

    /// <summary>PDF rendering is optional wiring; preview degrades when it is absent.</summary>
    private static IPdfPageRenderer? ResolveRenderer()
    {
        // Any failure to resolve leaves the renderer null. PDFs then get the generic "no preview"
        // message, because IsPdf requires a renderer.
        try
        {
            return ApplicationServiceProvider.ResolveService<IPdfPageRenderer>();
        }
        catch (Exception)
        {
            return null;
        }
    }

    [Reactive] public string Title { get; private set; } = string.Empty;
    [Reactive] public string Extension { get; private set; } = string.Empty;
    [Reactive] public Bitmap? Image { get; private set; }
    [Reactive] public int PageIndex { get; private set; }
    [Reactive] public int PageCount { get; private set; }
    [Reactive] public bool IsPdf { get; private set; }
    [Reactive] public bool IsImage { get; private set; }
    [Reactive] public bool IsPreviewUnavailable { get; private set; }
    [Reactive] public string UnavailableHint { get; private set; } = string.Empty;

    /// <summary>"Page 2 / 5" — for the pager under the rendered page.</summary>
    public string PageText => string.Format(LanguageLocalizer.Instance["PreviewPageFormat"],
        PageIndex + 1, PageCount);

    /// <summary>Every stored version of the document — feeds the history dropdown.</summary>
    public ObservableCollection<DocumentVersionRow> Versions { get; } = new();

    /// <summary>True when there is more than one version — the history dropdown only shows then.</summary>
    public bool HasHistory => Versions.Count > 1;

    /// <summary>Which copy the preview is showing — empty while it is the current one, else "Version 2".</summary>
    [Reactive] public string ShownVersionLabel { get; private set; } = string.Empty;

    public bool IsShowingOldVersion => !string.IsNullOrEmpty(ShownVersionLabel);

    public bool HasPages => IsPdf && PageCount > 1;

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> PreviousPageCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> NextPageCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> OpenExternallyCommand { get; }
    public ReactiveCommand<DocumentVersionRow, System.Reactive.Unit> ShowVersionCommand { get; }
    public ReactiveCommand<DocumentVersionRow, System.Reactive.Unit> OpenVersionCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CloseCommand { get; }

    protected override async Task OnLoadAsync()
    {
        var versions = await _files.GetVersionsAsync(_fileId);
        Versions.Clear();
        foreach (var version in versions)
        {
            Versions.Add(new DocumentVersionRow { Dto = version });
        }

        // HasHistory is computed from Versions and raises nothing by itself, so it is raised once
        // the list is filled.
        this.RaisePropertyChanged(nameof(HasHistory));

        // Shows the id given to the constructor, which is not necessarily the current version.
        await ShowVersionAsync(_fileId);
    }

    /// <summary>Loads one stored version (by row id) and shows it in the right pane.</summary>
    private async Task ShowVersionAsync(Guid rowId)
    {
        var file = await _files.GetFile(rowId);
        // An unknown id leaves the pane, and the id that "open externally" uses, on the previous
        // document.
        if (file is null)
        {
            return;
        }

        // Updated before the content is fetched, so "open externally" follows the selection even
        // when there is no local content.
        _shownId = rowId;
        _content = await _files.GetContentAsync(rowId);
        Title = string.IsNullOrWhiteSpace(file.Name) ? file.FileName : file.Name;
        // The content type wins over the file-name extension. Lowercasing lets ".PDF" match the
        // checks below.
        Extension = (DocumentMedia.Extension(file.ContentType)
            ?? Path.GetExtension(file.FileName) ?? string.Empty).ToLowerInvariant();
        // A file with no parent counts as the current copy and gets no label. Math.Max shows a
        // version 0 as "Version 1".
        ShownVersionLabel = file.ParentFileId is null
            ? string.Empty
            : string.Format(LanguageLocalizer.Instance["VersionFormat"], Math.Max(1, file.Version));
        // Derived property, so it is raised by hand.
        this.RaisePropertyChanged(nameof(IsShowingOldVersion));
        IsPdf = Extension == ".pdf" && _renderer is not null;
        IsImage = ImageExtensions.Contains(Extension);
        // Reset before branching, so a previous version's image or page count never lingers behind
        // an "unavailable" message.
        Image = null;
        PageIndex = 0;
        PageCount = 0;

        if (_content is null || _content.Length == 0)
        {
            // This machine has only the metadata (or the file is gone).
            Unavailable("DocumentLocalOnlyHint");
            return;
        }

        if (IsPdf)
        {
            // Page counting runs off the UI thread. A count of 0 is treated as an unreadable file.
            PageCount = await Task.Run(() => _renderer!.PageCount(_content));
            if (PageCount == 0)
            {
                // Clearing IsPdf hides the pager for a file that cannot be paged.
                IsPdf = false;
                Unavailable("PreviewUnreadable");
                return;
            }

            // Clears the message left by a previously shown version.
            IsPreviewUnavailable = false;
            ShowPage(0);
        }
        else if (IsImage)
        {
            try
            {
                Image = new Bitmap(new MemoryStream(_content));
                IsPreviewUnavailable = false;
            }
            catch (Exception ex)
            {
                AppLog.ForContext<DocumentPreviewViewModel>().Warning(ex, "Image preview failed");
                IsImage = false;
                Unavailable("PreviewUnreadable");
            }
        }
        else
        {
            Unavailable("PreviewUnavailableHint");
        }
    }

    private void Unavailable(string hintKey)
    {
        IsPreviewUnavailable = true;
        UnavailableHint = LanguageLocalizer.Instance[hintKey];
        // HasPages depends on IsPdf and PageCount but raises nothing itself, so the pager would
        // not hide without this.
        this.RaisePropertyChanged(nameof(HasPages));
    }

    private void ShowPage(int index)
    {
        if (_content is null || _renderer is null || index < 0 || index >= PageCount)
        {
            return;
        }

        // Set before rendering, so the pager moves even when this page fails to render.
        PageIndex = index;
        try
        {
            // Unlike page counting, rendering runs on the calling thread.
            var png = _renderer.RenderPage(_content, index, 110);
            Image = png is null ? null : new Bitmap(new MemoryStream(png));
            if (Image is null)
            {
                Unavailable("PreviewUnreadable");
            }
        }
        catch (Exception ex)
        {
            AppLog.ForContext<DocumentPreviewViewModel>().Warning(ex, "PDF page preview failed");
            Unavailable("PreviewUnreadable");
        }

        // PageText and HasPages are derived values with no change notification of their own.
        this.RaisePropertyChanged(nameof(PageText));
        this.RaisePropertyChanged(nameof(HasPages));
    }
}
