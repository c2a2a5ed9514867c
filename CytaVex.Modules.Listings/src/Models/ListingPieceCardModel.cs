/*
 * Card model for one room of a listing on the pieces overview tab. It exposes display texts
 * derived from the card record, plus a command that hands the card back to the parent tab's
 * OpenCardAsync.
 */
using System.Reactive;
using Avalonia.Media.Imaging;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Listings.Dtos;
using CytaVex.Modules.Listings.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Listings.Models;

/// <summary>One room of a listing on its Pieces tab: thumbnail, name, type, surface, number of photos.</summary>
public sealed class ListingPieceCardModel
{
    public ListingPieceCardModel(ListingPieceOverviewTabViewModel parent, ListingPieceCardDto dto, Bitmap thumbnail)
    {
        Dto = dto;
        Thumbnail = thumbnail;
        OpenCommand = ReactiveCommand.CreateFromTask(() => parent.OpenCardAsync(this));
    }

    public ListingPieceCardDto Dto { get; }
    public Bitmap Thumbnail { get; }
    public bool HasThumbnail => Thumbnail is not null;
    public string Name => Dto.Name;
    /// <summary>
    /// The type text is looked up under ListingPieceType_ followed by the enum name.
    /// </summary>
    public string TypeText => LanguageLocalizer.Instance["ListingPieceType_" + Dto.Type];
    /// <summary>
    /// A size of zero or less shows a dash; 12.5 shows as 12.5 m² and 12.456 as 12.46 m².
    /// </summary>
    public string SizeText => Dto.Size > 0 ? $"{Dto.Size:0.##} m²" : "—";
    public int PictureCount => Dto.PictureCount;

    public ReactiveCommand<Unit, Unit> OpenCommand { get; }
}
