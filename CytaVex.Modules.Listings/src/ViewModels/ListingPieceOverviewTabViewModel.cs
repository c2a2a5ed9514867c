/*
 * Shows the pieces of one listing as cards and opens either a full-screen picture gallery or a
 * piece editor when a card is clicked. Loading starts in the constructor through the base class's
 * lazy load, which fetches card data for the listing in ListingDto and replaces Cards with a
 * freshly built collection. Clicking a card that has pictures fetches the listing's pictures and
 * the per-piece pictures, merges them into one bitmap list and uses GalleryStartIndex to open the
 * gallery at the clicked piece's first picture. Editing or adding a piece opens a sliding editor,
 * and the cards are reloaded only when that editor returns a result.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using CytaVex.Files;
using CytaVex.Modules.Listings.Models;
using ReactiveUI;

namespace CytaVex.Modules.Listings.ViewModels;

public class ListingPieceOverviewTabViewModel : LazyLoadedViewModelBase, IListingPieceAdderViewModel
{
    private readonly IListingAppService _listingAppService;
    private readonly IListingPieceService _listingPieceService;

    [ReactiveUI.Fody.Helpers.Reactive] public ListingDto ListingDto { get; set; }

    public ListingPieceOverviewTabViewModel(IListingAppService listingAppService, IListingPieceService listingPieceService, ListingDto dto)
    {
        _listingAppService = listingAppService;
        _listingPieceService = listingPieceService;
        ListingDto = dto;
        Cards = new ObservableCollection<ListingPieceCardModel>();
        // Starts the lazy load that ends in OnLoadAsync and LoadData; ListingDto must already be
        // set because LoadData reads its Id.
        BeginLoading();
    }

    protected override async Task OnLoadAsync()
    {
        await LoadData();
    }

    private async Task LoadData()
    {
        var dtos = await _listingPieceService.GetCardsAsync(ListingDto.Id);
        var cards = new System.Collections.Generic.List<ListingPieceCardModel>();
        foreach (var card in dtos)
            cards.Add(new ListingPieceCardModel(this, card, ToBitmap(card.Thumbnail)));
        // Cards is replaced rather than filled in place, so bindings see one property change for
        // the whole new set.
        Cards = new ObservableCollection<ListingPieceCardModel>(cards);
        // HasPieces is computed from Cards and has no change notification of its own, so it is
        // raised by hand after each replacement.
        this.RaisePropertyChanged(nameof(HasPieces));
    }

    /// <summary>
    /// Returns null for missing or empty content and for bytes that fail to decode as an image, so
    /// a bad thumbnail yields no image instead of an exception.
    /// </summary>
    private static Bitmap? ToBitmap(byte[]? content)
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

    [ReactiveUI.Fody.Helpers.Reactive] public ObservableCollection<ListingPieceCardModel> Cards { get; set; }

    public bool HasPieces => Cards.Count > 0;

    public async Task OpenCardAsync(ListingPieceCardModel card)
    {
        // No photos yet: editing is the only useful action.
        if (card.Dto.PictureCount == 0)
        {
            await EditPieceAsync(card);
            return;
        }

        // A bad picture must not crash the screen: show an alert instead.
        try
        {
            await OpenGalleryAtAsync(card);
        }
        catch (Exception exception)
        {
            await AlertAsync(exception.Message);
        }
    }

    private async Task OpenGalleryAtAsync(ListingPieceCardModel card)
    {
        // A null result from the listing service is treated as an empty picture list.
        var listingFilesMaybeNull = await _listingAppService.GetPicturesAsync(ListingDto.Id) ?? new System.Collections.Generic.List<CytaVex.Files.File>();
        // Pictures come grouped per piece, and their order here sets both the gallery order and
        // the offsets summed in GalleryStartIndex.
        var pieces = await _listingPieceService.GetPicturesByPieceAsync(ListingDto.Id);
        // A room's photos are in the listing's gallery as well; they are shown once, with their room.
        var listingPictures = listingFilesMaybeNull.OfType<CytaVex.Files.File>()
            .Where(file => pieces.All(piece => piece.Pictures.All(picture => picture.Id != file.Id))).ToList();

        var bitmaps = new System.Collections.Generic.List<Bitmap>();
        // The combined order is the listing's own pictures first, then each piece's pictures in
        // piece order, which is the layout GalleryStartIndex assumes.
        foreach (var file in listingPictures.Concat(pieces.SelectMany(piece => piece.Pictures)))
        {
            var bitmap = ToBitmap(file.Content);
            // Pictures that cannot be decoded are left out of the gallery.
            if (bitmap is not null)
                bitmaps.Add(bitmap);
        }
        // With nothing to show, the gallery is not opened.
        if (bitmaps.Count == 0)
            return;

        var index = GalleryStartIndex(
            listingPictures.Count,
            pieces.Select(piece => (piece.PieceId, piece.Pictures.Count)),
            card.Dto.Id);
        // Clamps the start to the last bitmap, since dropped pictures can make the list shorter
        // than the computed index; for example, index 9 with 8 bitmaps starts at 7.
        PicturesGalleryService.Instance.OpenPicturesInFullScreen(bitmaps, Math.Min(index, bitmaps.Count - 1), null);
    }

    /// <summary>
    /// Index, in the gallery's combined list, where the clicked piece begins:
    /// all the listing pictures come first, then each piece's pictures in order.
    /// </summary>
    public static int GalleryStartIndex(int listingPictureCount, System.Collections.Generic.IEnumerable<(System.Guid PieceId, int PictureCount)> pieces, System.Guid clickedPieceId)
    {
        // Example: 3 listing pictures and pieces (A, 2), (B, 4), (C, 1); clicking C adds 2 and 4
        // to 3 and returns 9, while clicking A returns 3.
        var index = listingPictureCount;
        foreach (var (pieceId, pictureCount) in pieces)
        {
            if (pieceId == clickedPieceId)
                return index;
            index += pictureCount;
        }
        // A piece id not found in the sequence falls back to the start of the gallery.
        return 0;
    }

    private async Task EditPieceAsync(ListingPieceCardModel card)
    {
        var piece = await _listingPieceService.GetAsync(card.Dto.Id);
        // The editor model is built through the application service provider with this view model,
        // the loaded piece and true as constructor arguments.
        var quickModel = (ListingPieceModel)ApplicationServiceProvider.CreateInstance(typeof(ListingPieceModel), new object[] { this, piece!, true })!;

        // A null result from the sliding panel ends here without reloading; otherwise the cards
        // are fetched again so the edits appear.
        if (await SlidingContentService.Instance.OpenSlidingContentAsync<ListingPieceModel>(quickModel, false, false, true, true) is null)
            return;

        await LoadData();
    }

    private static async Task AlertAsync(string message)
    {
        // Outside a classic desktop lifetime there is no main window to own the dialog, so the
        // alert is skipped.
        if (Avalonia.Application.Current?.ApplicationLifetime is not Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
            return;

        // Window creation and the modal dialog are marshalled to the UI thread, which Avalonia
        // requires for controls.
        await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
        {
            var window = new AlertWindow { DataContext = new AlertWindowViewModel(message) };
            await window.ShowDialog(desktop.MainWindow);
        });
    }

    /// <summary>
    /// Builds a piece model with the name "New Piece" and opens it in the sliding editor; as with
    /// editing, cards are reloaded only when the editor returns a non-null result.
    /// </summary>
    public ReactiveCommand<Unit, Unit> AddPieceCommand => ReactiveCommand.CreateFromTask(async _ =>
    {
        var piece = (ListingPieceModel)ApplicationServiceProvider.CreateInstance(typeof(ListingPieceModel), new object[] { this, "New Piece", true })!;

        if (await SlidingContentService.Instance.OpenSlidingContentAsync<ListingPieceModel>(piece, false, false, true, true) is null)
        {
            return;
        }

        await LoadData();
    });
}
