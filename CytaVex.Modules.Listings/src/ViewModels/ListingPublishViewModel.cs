/*
 * Lets the user reorder a listing's photos, pick a cover photo, open a printable showcase and
 * export a photo bundle to a chosen folder. Each photo becomes a PublishPhotoRow that holds the
 * photo data, its decoded image and a 1-based position. Each reorder or cover change is sent to
 * the photo service and then followed by a full reload, so after a successful edit the rows mirror
 * the stored order and cover. Failures while loading, editing, printing or exporting are caught
 * and turned into localized Error text. The computed HasPhotos, HasMessage and HasError flags are
 * raised by hand, since they have no notifications of their own.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Listings;
using ReactiveUI;

namespace CytaVex.Modules.Listings.ViewModels;

/// <summary>The parameters needed to prepare a listing for publication.</summary>
public sealed record ListingPublishContext(Guid ListingId, string ListingName);

/// <summary>One photo line: the listing photo and its rendered image.</summary>
public sealed class PublishPhotoRow : ReactiveObject
{
    /// <summary>
    /// isCover starts from the photo data, and position is set by the owner when the row is built.
    /// </summary>
    private bool isCover;
    private int position;

    public PublishPhotoRow(ListingPhotoDto dto, Bitmap? image)
    {
        Dto = dto;
        Image = image;
        isCover = dto.IsCover;
    }

    public ListingPhotoDto Dto { get; }

    public Guid FileId => Dto.FileId;

    public Bitmap? Image { get; }

    /// <summary>
    /// Lets the view tell apart rows that have a decoded image from those whose content was missing
    /// or undecodable.
    /// </summary>
    public bool HasImage => Image is not null;

    [ReactiveUI.Fody.Helpers.Reactive]
    public bool IsCover
    {
        get => isCover;
        set => this.RaiseAndSetIfChanged(ref isCover, value);
    }

    [ReactiveUI.Fody.Helpers.Reactive]
    public int Position
    {
        get => position;
        set => this.RaiseAndSetIfChanged(ref position, value);
    }

    public string PositionText => Position.ToString();
}

/// <summary>Photo editor and export sheet for one listing.</summary>
public class ListingPublishViewModel : LazyLoadedViewModelBase
{
    private readonly IListingPhotoService _photos;
    private readonly IListingShowcaseService _showcase;
    private readonly ListingPublishContext _context;

    public ListingPublishViewModel(IListingPhotoService photos, IListingShowcaseService showcase, ListingPublishContext context)
    {
        Photos = new ObservableCollection<PublishPhotoRow>();
        Message = string.Empty;
        Error = string.Empty;

        _photos = photos;
        _showcase = showcase;
        _context = context;

        // Each move passes a fixed offset of one place toward the start or the end; bounds are
        // checked in MoveAsync.
        MoveUpCommand = ReactiveCommand.CreateFromTask<PublishPhotoRow>(row => MoveAsync(row, -1));
        MoveDownCommand = ReactiveCommand.CreateFromTask<PublishPhotoRow>(row => MoveAsync(row, 1));
        SetCoverCommand = ReactiveCommand.CreateFromTask<PublishPhotoRow>(SetCoverAsync);
        PrintSheetCommand = ReactiveCommand.CreateFromTask(PrintAsync);
        ExportBundleCommand = ReactiveCommand.CreateFromTask(ExportAsync);
        // Closes this editor's sliding panel with a null result.
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<ListingPublishViewModel>(null));

        BeginLoading();
    }

    /// <summary>
    /// The localized format string receives the listing name as its first argument.
    /// </summary>
    public string EditorTitle => string.Format(
        LanguageLocalizer.Instance["ListingPublishTitleFormat"],
        _context.ListingName);

    public ObservableCollection<PublishPhotoRow> Photos { get; }

    /// <summary>
    /// Computed from Photos and raised through Raise, because collection changes do not notify this
    /// property.
    /// </summary>
    public bool HasPhotos => Photos.Count > 0;

    [ReactiveUI.Fody.Helpers.Reactive]
    public string Message
    {
        get;
        // The field keyword refers to the property's own backing field, which the setter updates
        // with change notification.
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public bool HasMessage => !string.IsNullOrEmpty(Message);

    [ReactiveUI.Fody.Helpers.Reactive]
    public string Error
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public bool HasError => !string.IsNullOrEmpty(Error);

    public ReactiveCommand<PublishPhotoRow, Unit> MoveUpCommand { get; }

    public ReactiveCommand<PublishPhotoRow, Unit> MoveDownCommand { get; }

    public ReactiveCommand<PublishPhotoRow, Unit> SetCoverCommand { get; }

    public ReactiveCommand<Unit, Unit> PrintSheetCommand { get; }

    public ReactiveCommand<Unit, Unit> ExportBundleCommand { get; }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    protected override Task OnLoadAsync() => ReloadAsync();

    private async Task ReloadAsync()
    {
        try
        {
            Error = string.Empty;
            var dtos = await _photos.GetAsync(_context.ListingId, true);
            // Existing rows are dropped and rebuilt in the order returned by the service, with
            // positions numbered from 1.
            Photos.Clear();
            var position = 1;
            foreach (var dto in dtos)
                Photos.Add(new PublishPhotoRow(dto, Decode(dto.Content)) { Position = position++ });
        }
        catch (Exception exception)
        {
            Fail(exception);
        }

        Raise();
    }

    /// <summary>
    /// Returns null for missing, empty or undecodable content; the stream is disposed when the
    /// method returns.
    /// </summary>
    private static Bitmap? Decode(byte[]? content)
    {
        if (content is null || content.Length == 0)
            return null;

        try
        {
            using var stream = new MemoryStream(content);
            return new Bitmap(stream);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private async Task MoveAsync(PublishPhotoRow? row, int delta)
    {
        if (row is null)
            return;

        // Example: with rows A, B, C, MoveUp on B gives index 1 and target 0, so the order sent is
        // B, A, C; MoveDown on C gives target 3, which equals Count and is ignored, and a row no
        // longer in Photos gives index -1.
        var index = Photos.IndexOf(row);
        var target = index + delta;
        if (index < 0 || target < 0 || target >= Photos.Count)
            return;

        try
        {
            Error = string.Empty;
            // The full id list with the two entries swapped is sent, not a single move, and the
            // reload then renumbers positions from the stored order.
            var ids = Photos.Select(photo => photo.FileId).ToList();
            (ids[index], ids[target]) = (ids[target], ids[index]);
            await _photos.SetOrderAsync(_context.ListingId, ids);
            await ReloadAsync();
        }
        catch (Exception exception)
        {
            Fail(exception);
        }
    }

    private async Task SetCoverAsync(PublishPhotoRow? row)
    {
        if (row is null)
            return;

        try
        {
            Error = string.Empty;
            // Only the chosen file id is sent; which row loses its cover status is read back from
            // the reload.
            await _photos.SetCoverAsync(_context.ListingId, row.FileId);
            await ReloadAsync();
        }
        catch (Exception exception)
        {
            Fail(exception);
        }
    }

    private async Task PrintAsync()
    {
        try
        {
            Error = string.Empty;
            // Both texts are cleared before the showcase opens, so only this operation's outcome
            // is shown.
            Message = string.Empty;
            await _showcase.OpenAsync(_context.ListingId);
        }
        catch (Exception exception)
        {
            Fail(exception);
        }

        Raise();
    }

    private async Task ExportAsync()
    {
        try
        {
            Error = string.Empty;
            Message = string.Empty;
            // Builds the bundle with 12 as the second argument; its folder name and files go to
            // the folder exporter together with the localized prompt text.
            var bundle = await _showcase.BuildBundleAsync(_context.ListingId, 12);
            var folder = await FolderExporter.ExportAsync(
                bundle.FolderName,
                bundle.Files.Select(file => new ExportedFile(file.Name, file.Content)).ToList(),
                LanguageLocalizer.Instance["ListingBundlePickFolder"]);

            // A null folder result ends the export with no message and without reaching Raise.
            if (folder is null)
                return;

            // The success text receives the bundle's photo count as its first argument and the
            // folder as its second.
            Message = string.Format(
                LanguageLocalizer.Instance["ListingBundleWrittenFormat"],
                bundle.PhotoCount,
                folder);
        }
        catch (Exception exception)
        {
            Fail(exception);
        }

        Raise();
    }

    private void Fail(Exception exception)
    {
        // The exception message is used as a localizer key, so the text shown is whatever the
        // localizer returns for that key.
        Error = LanguageLocalizer.Instance[exception.Message];
        Raise();
    }

    private void Raise()
    {
        // These flags are computed from Photos, Message and Error, so they are raised together
        // after operations that may change them.
        foreach (var property in new[] { nameof(HasPhotos), nameof(HasMessage), nameof(HasError) })
            this.RaisePropertyChanged(property);
    }
}
