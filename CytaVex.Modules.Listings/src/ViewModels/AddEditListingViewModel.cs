/*
 * Edits a listing, new or existing, and saves it in stages. The constructor copies the listing
 * record into editable properties and creates the rooms sub-editor with this model. SaveAsync
 * writes the fields back and sends the listing without its rooms and pictures. It then creates or
 * updates every room under the listing id, hands the saved rooms back to the sub-editor so it can
 * store their pictures and delete removed rooms, and closes with this model. ListingKindOption
 * pairs each kind with the localized chip label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Listings.ViewModels;

/// <summary>A transaction kind offered by the listing editor and the listings filter, with its label.</summary>
public sealed record ListingKindOption(ListingKindType Kind, string Label)
{
    /// <summary>The kinds a listing is made as, in the words its list chips show.</summary>
    public static IReadOnlyList<ListingKindOption> All() =>
    [
        new(ListingKindType.Sale, LanguageLocalizer.Instance["ListingForSale"]),
        new(ListingKindType.Rent, LanguageLocalizer.Instance["ListingForRent"]),
        new(ListingKindType.Booking, LanguageLocalizer.Instance["ListingShortTerm"]),
    ];
}

/// <summary>
/// The listing editor (new or edit): what the property is, where, its prices, and its rooms
/// (<see cref="AddEditListingPiecesViewModel"/>). Closes with itself as result once saved.
/// </summary>
public class AddEditListingViewModel : ViewModelBase
{
    private readonly IListingAppService _listings;
    private readonly IListingPieceService _pieces;

    public AddEditListingViewModel(IListingAppService listings, IListingPieceService pieces,
        ListingDto listing = null, ListingKindType kind = ListingKindType.Sale)
    {
        _listings = listings;
        _pieces = pieces;
        // Edit mode is fixed by whether a listing was passed. A new listing starts with the
        // requested kind and an empty room list.
        IsEditing = listing is not null;
        ListingDto = listing ?? new ListingDto { Kind = kind, Pieces = [] };

        Name = ListingDto.Name;
        // Matches the listing's kind, or the requested one when it has none, against the options.
        // An unmatched kind falls back to the first option, Sale.
        Kind = Kinds.FirstOrDefault(k => k.Kind == (ListingDto.Kind ?? kind)) ?? Kinds[0];
        Type = ListingDto.Type;
        // Converted from double to decimal for the editor; SaveAsync converts it back.
        Size = ListingDto.Size is { } size ? (decimal)size : null;
        Address = ListingDto.Address;
        City = ListingDto.City;
        District = ListingDto.District;
        Description = ListingDto.Description;
        SellingPrice = ListingDto.ActualSellingPrice;
        RentByMonthPrice = ListingDto.RentByMonthPrice;
        RentByDayPrice = ListingDto.RentByDayPrice;

        // The sub-editor is created with this model, so it can reach the listing being edited.
        Pieces = ApplicationServiceProvider.CreateInstance<AddEditListingPiecesViewModel>(this);
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CancelCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AddEditListingViewModel>(null));
    }

    public ListingDto ListingDto { get; private set; }

    public bool IsEditing { get; }

    public string Title => LanguageLocalizer.Instance[IsEditing ? "EditListing" : "AddListing"];

    public IReadOnlyList<ListingKindOption> Kinds { get; } = ListingKindOption.All();

    public IReadOnlyList<ListingType> Types { get; } = Enum.GetValues<ListingType>().Distinct().ToList();

    public AddEditListingPiecesViewModel Pieces { get; }

    [Reactive] public string Name { get; set; }
    [Reactive] public ListingKindOption Kind { get; set; }
    [Reactive] public ListingType? Type { get; set; }
    [Reactive] public decimal? Size { get; set; }
    [Reactive] public string Address { get; set; }
    [Reactive] public string City { get; set; }
    [Reactive] public string District { get; set; }
    [Reactive] public string Description { get; set; }
    [Reactive] public decimal? SellingPrice { get; set; }
    [Reactive] public decimal? RentByMonthPrice { get; set; }
    [Reactive] public decimal? RentByDayPrice { get; set; }
    [Reactive] public string Error { get; set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    private async Task SaveAsync()
    {
        Error = string.Empty;
        if (string.IsNullOrWhiteSpace(Name))
        {
            Error = LanguageLocalizer.Instance["ListingNeedsName"];
            return;
        }

        try
        {
            // The fields are written into the held record itself, before any service call.
            var dto = ListingDto;
            dto.Name = Name.Trim();
            dto.Kind = Kind.Kind;
            dto.Type = Type;
            dto.Size = Size is { } size ? (double)size : null;
            dto.Address = Address;
            dto.City = City;
            dto.District = District;
            dto.Description = Description;
            dto.ActualSellingPrice = SellingPrice;
            dto.RentByMonthPrice = RentByMonthPrice;
            dto.RentByDayPrice = RentByDayPrice;
            // The rooms are saved apart, through their own service, once the listing has its id.
            var rooms = dto.Pieces;
            // Rooms and pictures are stripped from the listing payload. The rooms are kept aside
            // and put back after the call.
            dto.Pieces = null;
            dto.Pictures = null;
            if (IsEditing)
                await _listings.UpdateAsync(dto);
            else
                dto = await _listings.CreateAsync(dto);
            dto.Pieces = rooms;
            ListingDto = dto;
            // The sub-editor gets the saved listing before the rooms are saved, so their listing
            // id and gallery calls use it.
            Pieces.ListingDto = dto;

            var saved = new List<ListingPieceDto>();
            foreach (var piece in Pieces.GetListingPieceDtos())
            {
                // Every room is tied to the listing id, which a create has only just produced.
                piece.ListingId = dto.Id;
                // An empty id marks a new room, and its created copy, which carries the id, takes
                // its place. An updated room is kept as sent.
                if (piece.Id == Guid.Empty)
                    saved.Add(await _pieces.CreateAsync(piece));
                else
                {
                    await _pieces.UpdateAsync(piece);
                    saved.Add(piece);
                }
            }
            // The saved rooms go back to the sub-editor before their pictures are stored, since
            // the pictures need the room ids.
            Pieces.SetListingPieceDtos(saved);
            await Pieces.SaveListingPiecesPictures();
            // Deleted rooms are removed last. An exception at any step shows its message and
            // leaves the editor open, with the steps already done kept.
            await Pieces.RemoveDeletedPieces();
            SlidingContentService.Instance.CloseSlidingContent<AddEditListingViewModel>(this);
        }
        catch (Exception exception)
        {
            Error = LanguageLocalizer.Instance[exception.Message];
        }
    }
}
