namespace CytaVex.Accounting;

/// <summary>Registre des immobilisations et dotations aux amortissements.</summary>
public interface IDepreciationService
{
    /// <summary>
    /// Reads every fixed asset of the register.
    /// </summary>
    Task<List<FixedAssetDto>> GetAllAsync();

    Task<FixedAssetDto> GetAsync(Guid id);

    /// <summary>Tableau d'amortissement d'une immobilisation.</summary>
    Task<List<AssetScheduleRowDto>> GetScheduleAsync(Guid id);

    /// <summary>
    /// Creates or updates the asset described by the input and returns the saved state.
    /// </summary>
    Task<FixedAssetDto> SaveAsync(FixedAssetDto input);

    Task DeleteAsync(Guid id);

    /// <summary>Génère (ou régénère) la dotation de l'exercice pour toutes les immobilisations du registre.</summary>
    Task<DepreciationRunDto> GenerateYearAsync(int year);

    /// <summary>Cession d'une immobilisation à la date et au prix donnés, avec constatation du résultat de cession.</summary>
    Task<DisposalResultDto> DisposeAsync(Guid assetId, DateTime date, decimal salePrice);
}
