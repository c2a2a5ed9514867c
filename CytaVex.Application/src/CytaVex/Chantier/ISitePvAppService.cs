using CytaVex.Carriers;

namespace CytaVex.Chantier;

/// <summary>
/// Registre des PV de chantier, rattachés à un porteur (<see cref="CarrierRef"/>).
/// </summary>
public interface ISitePvAppService
{
    /// <param name="carrier">Le porteur dont on lit les PV.</param>
    Task<List<SitePvDto>> GetAsync(CarrierRef carrier);

    /// <summary>
    /// Creates or updates a site PV.
    /// </summary>
    Task<SitePvDto> SaveAsync(SaveSitePvDto input);
    /// <summary>
    /// Deletes a site PV.
    /// </summary>
    Task DeleteAsync(Guid id);
}
