/*
 * Turns one MortgageDto into read-only display values for a guarantee row. Every text is computed
 * once in the constructor, and a null apartment name, registry reference or release date becomes
 * an empty string. IsReleasing is the only settable, change-notifying property.
 */
using System.Globalization;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Formatting;
using CytaVex.Legal;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Legal.ViewModels;

/// <summary>Une garantie (description, libellés métier, état de mainlevée).</summary>
public sealed class MortgageRow : ReactiveObject
{
    [Reactive] public bool IsReleasing { get; set; }

    #region Constructors

    public MortgageRow(MortgageDto dto)
    {
        Dto            = dto;
        ProjectName    = dto.ProjectName;
        ApartmentName  = dto.ApartmentName ?? string.Empty;
        // Depends on ApartmentId rather than the name, so a linked apartment with a null name
        // still counts.
        HasApartment   = dto.ApartmentId is not null;
        BeneficiaryName= dto.BeneficiaryName;
        // The rank is inserted into a localized format string using the current culture.
        RankText       = string.Format(CultureInfo.CurrentCulture, LanguageLocalizer.Instance["Mortgage_Rank_Format"], dto.Rank);
        AmountText     = Money.Exact(dto.GuaranteedAmount);
        InscribedText  = FrenchTypography.ShortDate(dto.InscribedAt);
        RegistryReference = dto.RegistryReference ?? string.Empty;
        IsActive       = dto.IsActive;
        // Stays empty until the guarantee has a release date, and otherwise shows the short date
        // in the localized sentence.
        ReleasedText   = dto.ReleasedAt is null ? string.Empty : string.Format(LanguageLocalizer.Instance["Mortgage_Released_At"], FrenchTypography.ShortDate(dto.ReleasedAt));
    }

    #endregion

    #region Properties & Fields - Public

    public MortgageDto Dto { get; }

        public string ProjectName { get; }
        public string ApartmentName { get; }
        public bool HasApartment { get; }
        public string BeneficiaryName { get; }
        public string RankText { get; }
        public string AmountText { get; }
        public string InscribedText { get; }
        public string RegistryReference { get; }
        public bool IsActive { get; }
        public string ReleasedText { get; }

    #endregion
}
