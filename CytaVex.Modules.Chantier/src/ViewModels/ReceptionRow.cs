using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Chantier;
using CytaVex.Formatting;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>One construction reception in the work queues and on sites.</summary>
public sealed class ReceptionRow : ReactiveUI.ReactiveObject
{
    public ReceptionRow(ReceptionDto dto)
    {
        Dto = dto;
        // The refusal form binds to this, so it starts as an empty string, not null.
        ReasonInput = string.Empty;
    }

    public ReceptionDto Dto { get; }

    public string Number => Dto.Number;

    public string DateText => FrenchTypography.ShortDate(Dto.Date);

    public string KindLabel => LanguageLocalizer.Instance[
        Dto.Kind == ReceptionKind.Provisional ? "ReceptionProvisional" : "ReceptionFinal"];

    public bool HasScope => !string.IsNullOrWhiteSpace(Dto.Scope);

    public string ScopeText => Dto.Scope ?? string.Empty;

    /// <summary>A correction of a signed reception points back to it.</summary>
    public bool IsRectificative => Dto.RectifiesId != null;

    /// <summary>
    /// The enum member name becomes the resource key, so renaming a status needs a matching key.
    /// </summary>
    public string StatusLabel => LanguageLocalizer.Instance["ReceptionStatus_" + Dto.Status];

    /// <summary>
    /// Draft and any other status besides Signed and Pending show grey.
    /// </summary>
    public string StatusBrushKey => Dto.Status switch
    {
        ReceptionStatus.Signed => "GreenBrush",
        ReceptionStatus.Pending => "GoldBrush",
        _ => "GrayBrush",
    };

    /// <summary>
    /// Background and text both come from the one status brush, so the chip colours follow the
    /// status together.
    /// </summary>
    public string StatusBgKey => ChipPalette.Soft(StatusBrushKey);

    public string StatusFgKey => ChipPalette.Strong(StatusBrushKey);

    /// <summary>The two guarantee deadlines: GPA until, décennale until.</summary>
    public string WarrantiesText => string.Format(
        LanguageLocalizer.Instance["ReceptionWarrantiesFormat"],
        FrenchTypography.ShortDate(Dto.WarrantyParfaitAchevementUntil, ""),
        FrenchTypography.ShortDate(Dto.WarrantyDecennaleUntil, ""));

    /// <summary>The deadlines are set when the reception is signed.</summary>
    public bool HasWarranties => Dto.WarrantyParfaitAchevementUntil != null || Dto.WarrantyDecennaleUntil != null;

    public bool IsDraft => Dto.Status == ReceptionStatus.Draft;

    public bool IsPending => Dto.Status == ReceptionStatus.Pending;

    public bool IsSigned => Dto.Status == ReceptionStatus.Signed;

    /// <summary>
    /// Only signed receptions that have a stored path offer the archive.
    /// </summary>
    public bool HasArchive => IsSigned && !string.IsNullOrWhiteSpace(Dto.ArchivePath);

    /// <summary>
    /// The inline refusal form, opened per row.
    /// </summary>
    [Reactive] public bool IsDeciding { get; set; }

    [Reactive] public string ReasonInput { get; set; }
}
