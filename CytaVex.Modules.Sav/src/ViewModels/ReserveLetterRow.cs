using CytaVex.Apps.MVVM.Services.Localization;

using CytaVex.Formatting;
using CytaVex.Files.Dtos;

namespace CytaVex.Modules.Sav.ViewModels;

/// <summary>
/// Ligne du tiroir des courriers : un courrier déjà émis. Le libellé utile est
/// le nom ; le fichier n'est montré qu'à défaut de nom.
/// </summary>
public sealed class ReserveLetterRow
{
    public required DocumentItemDto Dto { get; init; }

    /// <summary>
    /// A name that is empty or only whitespace falls back to the file name.
    /// </summary>
    public string Title => string.IsNullOrWhiteSpace(Dto.Name) ? Dto.FileName : Dto.Name;

    /// <summary>
    /// The version suffix appears only from version 2. A first version shows the date alone.
    /// </summary>
    public string Detail => FrenchTypography.ShortDate(Dto.CreationTime)
        + (Dto.Version > 1 ? " · " + string.Format(LanguageLocalizer.Instance["VersionFormat"], Dto.Version) : string.Empty);
}
