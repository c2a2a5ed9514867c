using System.Reactive;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using CytaVex.Ai;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.MVVM.Controls.Ai;

/// <summary>
/// Reading a supplier's document (purchase order, quote, invoice; PDF or picture) into an editor:
/// the user picks or hands over a file, the assistant reads it (<see cref="IPurchaseDocumentExtractor"/>)
/// and <see cref="Extracted"/> gives the editor what was read. <see cref="Forgotten"/> tells it the
/// user dropped the document, and <see cref="RecordDecision"/> records what the user did with the
/// reading. Shown by <see cref="PurchaseDocumentIntakeView"/>.
/// </summary>
public class PurchaseDocumentIntake : ReactiveObject
{
    private readonly IPurchaseDocumentExtractor _documents;
    private PurchaseDocumentExtraction _last;

    public PurchaseDocumentIntake(IPurchaseDocumentExtractor documents)
    {
        _documents = documents;
        var canRead = this.WhenAnyValue(x => x.IsReading, reading => !reading);
        PickCommand = ReactiveCommand.CreateFromTask(PickAsync, canRead);
        ForgetCommand = ReactiveCommand.Create(Forget, this.WhenAnyValue(x => x.HasDocument));
    }

    /// <summary>The editor applies what was read.</summary>
    public event Func<PurchaseDocumentExtraction, Task> Extracted;

    /// <summary>The user dropped the document: the editor clears what it noted from it.</summary>
    public event Action Forgotten;

    /// <summary>The assistant may read documents (licensed, consented, online).</summary>
    public bool IsAvailable
    {
        get
        {
            try
            {
                return _documents != null && ApplicationServiceProvider.ResolveService<AiGate>().IsAvailable;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
    }

    public ReactiveCommand<Unit, Unit> PickCommand { get; }

    public ReactiveCommand<Unit, Unit> ForgetCommand { get; }

    [Reactive] public bool IsReading { get; private set; }

    [Reactive] public bool HasDocument { get; private set; }

    [Reactive] public string FileName { get; private set; }

    /// <summary>What became of the reading: the kind of document read, or why it was refused.</summary>
    [Reactive] public string Status { get; private set; }

    /// <summary>The language key of a document kind, e.g. "AiDocKindInvoice".</summary>
    public static string KindKey(PurchaseDocumentKind kind) => "AiDocKind" + kind;

    public async Task ReadAsync(string fileName, byte[] content, string mediaType)
    {
        IsReading = true;
        FileName = fileName;
        Status = LanguageLocalizer.Instance["AiDocReading"];
        try
        {
            var document = await _documents.ReadAsync(content, mediaType, fileName);
            _last = document;
            HasDocument = !document.IsRejected;
            Status = document.IsRejected
                ? LanguageLocalizer.Instance[document.RejectionKey ?? PurchaseDocumentKeys.Unreadable]
                : LanguageLocalizer.Instance[KindKey(document.Kind)];
            if (!document.IsRejected && Extracted != null)
                await Extracted(document);
        }
        finally
        {
            IsReading = false;
        }
    }

    /// <summary>Records whether the user kept the reading as it was, reworked it, or rejected it.</summary>
    public void RecordDecision(AiDecision decision)
    {
        if (_last is { IsRejected: false })
            _documents.RecordDecision(_last.JournalEntryId, decision);
    }

    private async Task PickAsync()
    {
        var topLevel = TopLevel.GetTopLevel(
            (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
        if (topLevel is null)
            return;

        var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = false,
            FileTypeFilter = [FilePickerFileTypes.Pdf, FilePickerFileTypes.ImageAll]
        });
        var file = files.FirstOrDefault();
        if (file is null)
            return;

        await using var stream = await file.OpenReadAsync();
        using var memory = new MemoryStream();
        await stream.CopyToAsync(memory);
        await ReadAsync(file.Name, memory.ToArray(), MediaTypeOf(file.Name));
    }

    private static string MediaTypeOf(string fileName) =>
        Path.GetExtension(fileName).ToLowerInvariant() switch
        {
            ".pdf" => "application/pdf",
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".webp" => "image/webp",
            ".gif" => "image/gif",
            _ => "application/octet-stream"
        };

    private void Forget()
    {
        // The recorded reading stays; a later decision still refers to it.
        HasDocument = false;
        FileName = null;
        Status = null;
        Forgotten?.Invoke();
    }
}
