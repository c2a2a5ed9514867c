using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Carriers;

namespace CytaVex.Chantier;

/// <summary>
/// Warranties recorded against provisional acceptance dates.
/// </summary>
public interface IWarrantyRegistryService
{
    /// <summary>
    /// The register. Restricted by carrier is what the site page wants; the company page
    /// takes everything.
    /// </summary>
    Task<List<WarrantyDto>> GetAsync(CarrierRef? carrier = null);

    /// <summary>
    /// Whether the carrier was covered by a warranty of the given kind at the given date.
    /// </summary>
    Task<bool?> IsCoveredAsync(Guid carrierId, WarrantyKind kind, DateTime at);
}
