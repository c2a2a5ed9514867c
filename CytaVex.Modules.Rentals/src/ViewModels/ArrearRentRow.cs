using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Rentals;

namespace CytaVex.Modules.Rentals.ViewModels;

/// <summary>
/// Mise en forme d'un retard pour la liste : l'âge de l'impayé porte
/// la couleur de la ligne — de l'or au rouge au-delà de 90 jours.
/// </summary>
public sealed class ArrearRentRow(ArrearRentDto dto)
{
    public ArrearRentDto Dto { get; } = dto;

    /// <summary>
    /// The month name follows the localizer's culture.
    /// </summary>
    public string PeriodText => Dto.Period.ToString("MMMM yyyy",
        LanguageLocalizer.Instance.Culture);

    public string DueDateText => Dto.DueDate.ToString("dd/MM/yyyy",
        LanguageLocalizer.Instance.Culture);

    public string RemainingText => Money.Format(Dto.Remaining);

    public string PropertyLabel => Dto.PropertyLabel;

    public string LeaseNumber => Dto.LeaseNumber;

    /// <summary>
    /// DaysLate also sets AgeBrushKey: up to 30 gold, 31 to 90 brown, 91 and above red; zero or
    /// negative stay gold.
    /// </summary>
    public string DaysLateText => string.Format(
        LanguageLocalizer.Instance["DaysLateFormat"], Dto.DaysLate);

    /// <summary>L'ancienneté de la dette se lit du premier coup d'œil.</summary>
    public string AgeBrushKey => Dto.DaysLate switch
    {
        <= 30 => "GoldBrush",
        <= 90 => "BrownBrush",
        _ => "RedBrush",
    };
}
