/*
 * Edits one room of a listing together with its photos. Stored photos carry a file id, while newly
 * picked ones carry only their bytes until saved; removing a stored photo records its id so the
 * removal is applied at save time. GetDto gives the room as saved and SetId stores the id a create
 * returns. SaveAllPicturesOnAdd then uploads new photos and attaches them to both the room and the
 * listing gallery, which needs the room id first. In quick mode SaveAsync does all of this itself
 * and closes the panel with this model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Files;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using CytaVex.Modules.Listings.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Listings.Models;

/// <summary>A picture of a piece: one already stored, or one picked and not yet uploaded.</summary>
public sealed class ListingPiecePicture
{
    /// <summary>
    /// Null means the picture has not been uploaded yet; the save step uploads exactly these.
    /// </summary>
    public Guid? FileId { get; init; }
    public string Name { get; init; } = string.Empty;
    public byte[] Content { get; init; } = [];
    /// <summary>
    /// Decoded from the bytes; null when they are empty or cannot be decoded.
    /// </summary>
    public Bitmap Image { get; init; }
}

/// <summary>
/// The editor of one room of a listing (name, type, surface, photos). Inside the listing editor it
/// only holds the piece, which the listing saves; opened alone (<c>quick</c>) from the Pieces tab it
/// saves the piece itself and closes with itself as result.
/// </summary>
public class ListingPieceModel : ViewModelBase
{
    private readonly IListingPieceService _pieces;
    private readonly IListingAppService _listings;
    private readonly IFilesService _files;
    private readonly IListingPieceAdderViewModel _parent;
    /// <summary>
    /// Ids of stored pictures removed since the room was opened; the list is cleared once
    /// SaveAllPicturesOnAdd has applied them.
    /// </summary>
    private readonly List<Guid> _removedPictures = [];

    /// <summary>
    /// Opens an existing room by copying its fields and wrapping each stored picture with its
    /// decoded image. A null picture list gives an empty collection.
    /// </summary>
    public ListingPieceModel(IListingPieceService pieces, IListingAppService listings, IFilesService files, IListingPieceAdderViewModel parent, ListingPieceDto piece, bool quick = false)
        : this(pieces, listings, files, parent, piece.Name, quick)
    {
        // Replaces the placeholder record built by the chained constructor, so the room keeps its
        // id for later saves.
        ListingPieceDto = piece;
        Type = piece.Type;
        Size = (decimal)piece.Size;
        Pictures = new ObservableCollection<ListingPiecePicture>((piece.Pictures ?? []).Select(file => new ListingPiecePicture
        {
            FileId = file.Id, Name = file.Name, Content = file.Content, Image = ToBitmap(file.Content)
        }));
    }

    /// <summary>
    /// Starts a new room with only a name. Its record has an empty id, which SaveAsync treats as a
    /// room to create, and takes the parent's listing id, or an empty id when the parent has no
    /// listing yet.
    /// </summary>
    public ListingPieceModel(IListingPieceService pieces, IListingAppService listings, IFilesService files, IListingPieceAdderViewModel parent, string name, bool quick = false)
    {
        _pieces = pieces;
        _listings = listings;
        _files = files;
        _parent = parent;
        IsQuick = quick;
        Name = name;
        ListingPieceDto = new ListingPieceDto { Name = name, ListingId = parent.ListingDto?.Id ?? Guid.Empty };

        AddPictureCommand = ReactiveCommand.CreateFromTask(AddPictureAsync);
        RemovePictureCommand = ReactiveCommand.Create<ListingPiecePicture>(RemovePicture);
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        // Cancelling closes the panel with a null result.
        CancelCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<ListingPieceModel>(null));
    }

    public ListingPieceDto ListingPieceDto { get; private set; }

    /// <summary>Opened alone, with its own save and cancel.</summary>
    public bool IsQuick { get; }

    [Reactive] public string Name { get; set; }
    [Reactive] public ListingPieceType Type { get; set; }
    [Reactive] public decimal? Size { get; set; }
    [Reactive] public string Error { get; set; } = string.Empty;
    [Reactive] public ObservableCollection<ListingPiecePicture> Pictures { get; set; } = [];

    /// <summary>
    /// Every value of the enum, offered as the type choices.
    /// </summary>
    public IReadOnlyList<ListingPieceType> Types { get; } = Enum.GetValues<ListingPieceType>();

    public ReactiveCommand<Unit, Unit> AddPictureCommand { get; }
    public ReactiveCommand<ListingPiecePicture, Unit> RemovePictureCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    /// <summary>The piece as the listing saves it (its pictures are stored apart, after the listing).</summary>
    public ListingPieceDto GetDto() => new()
    {
        Id = ListingPieceDto.Id,
        Name = (Name ?? string.Empty).Trim(),
        Type = Type,
        Size = (double)(Size ?? 0m),
        ListingId = _parent.ListingDto?.Id ?? ListingPieceDto.ListingId,
    };

    /// <summary>
    /// Called after a create, so the picture calls that follow use the new room id.
    /// </summary>
    public void SetId(Guid id) => ListingPieceDto.Id = id;

    /// <summary>Uploads the pictures picked since the piece was opened and attaches them to the
    /// piece and to its listing's gallery (the one the record and the publish panel show); drops the removed ones from both.</summary>
    public async Task SaveAllPicturesOnAdd()
    {
        // The listing id is read through GetDto, so the parent's current listing is preferred over
        // the one stored when the room was opened.
        var listingId = GetDto().ListingId;
        var added = new List<CytaVex.Files.File>();
        // Uploads run one after another in list order. An exception from any upload ends the
        // method before any gallery call.
        foreach (var picture in Pictures.Where(p => p.FileId is null))
            added.Add(await _files.UploadFile(picture.Name, picture.Content));
        // Both galleries receive the same uploaded files, and only when there is at least one.
        if (added.Count > 0)
        {
            await _pieces.AddPicturesInBulkToGalleryAsync(ListingPieceDto.Id, added);
            await _listings.AddPicturesInBulkToGalleryAsync(listingId, added);
        }
        // Each removed id is dropped from the room gallery first, then from the listing gallery.
        foreach (var fileId in _removedPictures)
        {
            await _pieces.RemovePictureFromGalleryAsync(ListingPieceDto.Id, fileId);
            await _listings.RemovePictureFromGalleryAsync(listingId, fileId);
        }
        // Reached only when every call succeeded, since an exception skips this line and keeps the
        // pending removals.
        _removedPictures.Clear();
    }

    private async Task AddPictureAsync()
    {
        // A null pick adds nothing.
        var picked = await ImagePicker.PickAsync();
        if (picked is null)
            return;
        // The new picture has no file id, so the next save uploads it.
        Pictures.Add(new ListingPiecePicture { Name = picked.Name, Content = picked.Content, Image = ToBitmap(picked.Content) });
    }

    private void RemovePicture(ListingPiecePicture picture)
    {
        if (picture is null)
            return;
        // Only stored pictures need a removal on the server; an unsaved one is simply dropped from
        // the list.
        if (picture.FileId is { } fileId)
            _removedPictures.Add(fileId);
        Pictures.Remove(picture);
    }

    private async Task SaveAsync()
    {
        Error = string.Empty;
        // A blank name stops the save with a localized message and no service call.
        if (string.IsNullOrWhiteSpace(Name))
        {
            Error = LanguageLocalizer.Instance["ListingPieceNeedsName"];
            return;
        }

        try
        {
            var dto = GetDto();
            // An empty id means the room is new. The id the create returns is stored before the
            // pictures are saved, since they attach to it.
            if (dto.Id == Guid.Empty)
                SetId((await _pieces.CreateAsync(dto)).Id);
            else
                await _pieces.UpdateAsync(dto);
            await SaveAllPicturesOnAdd();
            // Closing with this model as the result lets the opener read the saved room.
            SlidingContentService.Instance.CloseSlidingContent<ListingPieceModel>(this);
        }
        catch (Exception exception)
        {
            // The exception message is used as a localization key, and the panel stays open.
            Error = LanguageLocalizer.Instance[exception.Message];
        }
    }

    /// <summary>
    /// Empty or undecodable bytes give null instead of throwing, so one bad file does not stop the
    /// pictures from loading.
    /// </summary>
    private static Bitmap ToBitmap(byte[] content)
    {
        if (content is null || content.Length == 0)
            return null;
        try
        {
            return new Bitmap(content.ToStream());
        }
        catch (Exception)
        {
            return null;
        }
    }
}
