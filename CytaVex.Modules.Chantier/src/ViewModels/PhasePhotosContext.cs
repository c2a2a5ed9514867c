using Avalonia.Media.Imaging;
using CytaVex.Formatting;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Chantier;
using ReactiveUI;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>Contexte d'ouverture du panneau « Photos d'un jalon » : jalon dont on consulte les photos.</summary>
public sealed record PhasePhotosContext(Guid PhaseId, string PhaseName);

/// <summary>Une photo dans la liste du panneau — son image, sa date et sa légende.</summary>
public sealed class PhasePhotoRow : ReactiveObject
{
    /// <summary>
    /// The image may be null, and HasImage is then false. A blank or whitespace-only caption shows
    /// the localized placeholder instead.
    /// </summary>
    public PhasePhotoRow(PhasePhotoDto dto, Bitmap? image)
    {
        Dto = dto;
        Image = image;
    }

    /// <summary>La photo à l'identique.</summary>
    public PhasePhotoDto Dto { get; }

    /// <summary>L'image décodée — nulle s'il n'y en a pas.</summary>
    public Bitmap? Image { get; }

    /// <summary>Une image est-elle à afficher ?</summary>
    public bool HasImage => Image is not null;

    /// <inheritdoc cref="PhasePhotoDto.TakenOn" />
    public string TakenText => FrenchTypography.LongDate(Dto.TakenOn);

    /// <inheritdoc cref="PhasePhotoDto.Caption" />
    public string CaptionText => string.IsNullOrWhiteSpace(Dto.Caption)
        ? LanguageLocalizer.Instance["PhasePhotoNoCaption"] : Dto.Caption!;
}
