/*
 * Drives the document panel in one of two modes, chosen by the constructor. Given a File, it edits
 * that record; given a module and an optional owner, it creates a new one. The file picker, or
 * UseFile directly, supplies the content and file name. SaveCommand writes through a per-call
 * files service, stores the answer in Saved and closes the panel. Failures keep the panel open
 * with a localized Error.
 */
using System.Reactive;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Enums;
using CytaVex.Files;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using File = CytaVex.Files.File;

namespace CytaVex.Apps.MVVM.Controls.ViewModels;

/// <summary>
/// The sliding panel that uploads a document, or edits the name, type and expiry of one already
/// stored. A new document belongs to <see cref="Module"/> and, when given, to one record of it.
/// Saving closes the panel with this view model; cancelling closes it with null.
/// </summary>
public class AddEditDocumentViewModel : ReactiveObject
{
    /// <summary>
    /// Null means create mode; IsEdit reads only this field.
    /// </summary>
    private readonly File _file;
    private readonly Module? _module;
    private readonly Guid? _ownerId;
    /// <summary>
    /// Stays null until a file is picked. In edit mode, null means the stored content is kept.
    /// </summary>
    private byte[] _content;

    public AddEditDocumentViewModel()
    {
        // Save is enabled only when not busy, a name is typed, and either this is an edit or a
        // file was picked. IsEdit is not observed; it is re-read whenever the name, the picked
        // file name or the busy state changes.
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync,
            this.WhenAnyValue(x => x.DocumentName, x => x.PickedFileName, x => x.IsBusy,
                (name, picked, busy) => !busy && !string.IsNullOrWhiteSpace(name) && (IsEdit || picked is not null)));
        // Closes the panel by type, without passing this view model.
        CancelCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<AddEditDocumentViewModel>());
        PickFileCommand = ReactiveCommand.CreateFromTask(PickFileAsync);
    }

    public AddEditDocumentViewModel(File file) : this()
    {
        _file = file;
        DocumentName = file.Name;
        DocumentType = file.DocumentType;
        ExpiryDate = file.ExpiryDate;
        // Seeding PickedFileName with the stored file name means the extension used by
        // StoredFileName and ContentTypeOf comes from it until a new file is picked.
        PickedFileName = file.FileName;
    }

    public AddEditDocumentViewModel(Module module, Guid? ownerId) : this()
    {
        _module = module;
        // A null owner leaves the new document attached only to the module.
        _ownerId = ownerId;
    }

    public bool IsEdit => _file is not null;

    public string Title => LanguageLocalizer.Instance[IsEdit ? "Edit" : "UploadDocument"];

    [Reactive] public string DocumentName { get; set; }

    [Reactive] public string DocumentType { get; set; }

    [Reactive] public DateTime? ExpiryDate { get; set; }

    [Reactive] public string PickedFileName { get; private set; }

    [Reactive] public string Error { get; private set; }

    [Reactive] public bool IsBusy { get; private set; }

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    public ReactiveCommand<Unit, Unit> PickFileCommand { get; }

    /// <summary>
    /// The saved document, once saved.
    /// </summary>
    public File Saved { get; private set; }

    private async Task PickFileAsync()
    {
        // The picker is hosted by the main window of a classic desktop lifetime. Under any other
        // lifetime the command returns without doing anything.
        var topLevel = TopLevel.GetTopLevel(
            (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
        if (topLevel is null) return;

        var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions { AllowMultiple = false });
        // A cancelled picker returns no file, and the current choice is kept.
        if (files.FirstOrDefault() is not { } picked) return;

        // The whole file is read into memory, and the stream is disposed afterwards.
        await using var stream = await picked.OpenReadAsync();
        UseFile(picked.Name, await stream.ToByteArrayAsync());
    }

    /// <summary>
    /// Takes the content of a file; its name becomes the document's name when none is typed.
    /// </summary>
    public void UseFile(string fileName, byte[] content)
    {
        _content = content;
        PickedFileName = fileName;
        // With no name typed, picking "Invoice.pdf" sets the name to "Invoice". A name already
        // typed is kept.
        if (string.IsNullOrWhiteSpace(DocumentName))
            DocumentName = Path.GetFileNameWithoutExtension(fileName);
    }

    private async Task SaveAsync()
    {
        // Setting IsBusy disables SaveCommand for the duration, and the finally block clears it
        // even when saving fails.
        IsBusy = true;
        Error = null;
        try
        {
            var files = ApplicationServiceProvider.CreatePerCallService<IFilesService>();
            if (IsEdit)
            {
                _file.Name = DocumentName.Trim();
                _file.FileName = StoredFileName();
                _file.DocumentType = DocumentType;
                _file.ExpiryDate = ExpiryDate;
                // Only a newly picked file replaces the content, length and content type. An edit
                // without one keeps the stored content.
                if (_content is not null)
                {
                    _file.Content = _content;
                    _file.Length = _content.Length;
                    _file.ContentType = ContentTypeOf(PickedFileName);
                }

                Saved = await files.UpdateAsync(_file);
            }
            else
            {
                // Saving is enabled here only once PickedFileName is set, which only UseFile does,
                // together with _content. FileKey is a new GUID as 32 hex digits with no dashes.
                Saved = await files.CreateAsync(new File
                {
                    Name = DocumentName.Trim(),
                    FileName = StoredFileName(),
                    FileKey = Guid.NewGuid().ToString("N"),
                    Content = _content,
                    Length = _content.Length,
                    ContentType = ContentTypeOf(PickedFileName),
                    DocumentType = DocumentType,
                    ExpiryDate = ExpiryDate,
                    Module = _module,
                    ModuleId = _ownerId
                });
            }

            // Closes with this instance; callers read Saved from it.
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Document {DocumentName} not saved", DocumentName);
            // The exception message is used as the localization key.
            Error = LanguageLocalizer.Instance[exception.Message];
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>The typed name, which the lists show as the file's name, with the file's extension.</summary>
    private string StoredFileName()
    {
        var name = DocumentName.Trim();
        var extension = Path.GetExtension(PickedFileName ?? string.Empty);
        // The name "Contract" with a picked "scan.PDF" gives "Contract.PDF". "Contract.pdf" stays
        // as it is, because the comparison ignores case. With no picked name, the extension is
        // empty and the name is returned unchanged.
        return name.EndsWith(extension, StringComparison.OrdinalIgnoreCase) ? name : name + extension;
    }

    /// <summary>
    /// The extension is lowercased before matching. A missing or unlisted extension falls back to
    /// "application/octet-stream".
    /// </summary>
    private static string ContentTypeOf(string fileName) => Path.GetExtension(fileName ?? string.Empty).ToLowerInvariant() switch
    {
        ".pdf" => "application/pdf",
        ".png" => "image/png",
        ".jpg" or ".jpeg" => "image/jpeg",
        ".doc" => "application/msword",
        ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        ".xls" => "application/vnd.ms-excel",
        ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
        ".txt" => "text/plain",
        _ => "application/octet-stream"
    };
}
