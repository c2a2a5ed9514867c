using System;
using System.Threading.Tasks;

namespace CytaVex.Projects;

/// <summary>Applique un prix au m² par bloc/étage et recalcule tous les prix des lots du
/// projet. Le calcul vit intégralement côté serveur (un seul aller-retour) — l'UI ne fait
/// qu'appeler.</summary>
public interface ITariffService
{
    /// <summary>Applique le prix à l'aperçu et recalcule tous les prix des lots du projet (un
    /// aller-retour). Un bloc/étage invalide est ignoré comme au périmètre global, signalé dans
    /// <see cref="TariffRunDto.Notes"/>.</summary>
    Task<TariffRunDto> ApplyPriceAsync(
        Guid projectId,
        decimal pricePerM2,
        string blocName = null,
        string floorName = null,
        string facadeName = null);
}
