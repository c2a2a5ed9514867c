using CytaVex.Carriers;

namespace CytaVex.Chantier;

/// <summary>Catalogue de modèles de chantier et leur application à un chantier.</summary>
public interface IConstructionTemplateAppService
{
    /// <summary>
    /// Every site template in the catalogue.
    /// </summary>
    Task<List<ConstructionTemplateDto>> GetAllAsync();

    /// <summary>Crée ou modifie un modèle.</summary>
    Task<ConstructionTemplateDto> SaveAsync(ConstructionTemplateDto input);

    /// <summary>Supprime un modèle.</summary>
    Task DeleteAsync(Guid id);

    /// <summary>
    /// Applique un modèle au chantier de <paramref name="carrier"/> à partir de <paramref name="startDate"/>.
    /// </summary>
    Task<int> ApplyToCarrierAsync(CarrierRef carrier, Guid templateId, DateTime startDate);
}

/// <summary>
/// Hôte UI du chantier : l'UI fournit le modèle de vue des travaux, typé <c>object</c> pour que la couche
/// applicative ne dépende pas de l'UI.
/// </summary>
public interface IConstructionUiHost
{
    /// <summary>
    /// Crée le modèle de vue des travaux du porteur <paramref name="carrier"/>.
    /// </summary>
    object CreateWorksViewModel(CarrierRef carrier);
}
