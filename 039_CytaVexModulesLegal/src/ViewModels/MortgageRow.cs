using System.Globalization;
using CytaVex.Application.Services;
using CytaVex.Legal;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Legal.ViewModels;

/// <summary>Une garantie (description, libellés métier, état de mainlevée).</summary>
public sealed class MortgageRow : ReactiveObject
{
    /// <summary>
    /// This is the only member that can change after construction. Every other value is fixed from
    /// the DTO.
    /// </summary>
    [Reactive] public bool IsReleasing { get; set; }

    #region Constructors

    public MortgageRow(MortgageDto dto)
    {
        Dto            = dto;
        ProjectName    = dto.Project?.Name ?? string.Empty;
        ApartmentName  = dto.Apartment?.Name ?? string.Empty;
        // This is based on ApartmentId, not on the Apartment object, so it can be true while
        // ApartmentName is empty.
        HasApartment   = dto.ApartmentId is not null;
        BeneficiaryName= dto.BeneficiaryName;
        RankText       = string.Format(CultureInfo.CurrentCulture, "Mortgage_Rank_Format", dto.Rank);
        // N0 rounds to whole units and uses the current culture's grouping, e.g. 1250000 gives
        // "1,250,000" under en-US.
        AmountText     = string.Format(CultureInfo.CurrentCulture, "Mortgage_Amount_Format", dto.Amount.ToString("N0", CultureInfo.CurrentCulture), dto.CurrencyCode);
        // Empty when DateCompact returns null.
        InscribedText  = Format.DateCompact(dto.InscribedAt) ?? string.Empty;
        RegistryReference = dto.RegistryReference ?? string.Empty;
        IsActive       = dto.IsActive;
        // Empty while the guarantee has not been released.
        ReleasedText   = dto.ReleasedAt is null ? string.Empty : "Mortgage_Released_At_" + Format.DateCompact(dto.ReleasedAt);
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
