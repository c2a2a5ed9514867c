using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Crm.Dtos;

namespace CytaVex.Crm;

public interface IPropertyMatchingAppService
{
    /// <summary>
    /// Null when the client has no saved criteria.
    /// </summary>
    Task<MatchCriteriaDto?> GetCriteriaAsync(Guid clientId);

    Task SaveCriteriaAsync(Guid clientId, MatchCriteriaDto criteria);

    /// <summary>Available units that fit this client's criteria, best first.</summary>
    Task<List<PropertyMatchDto>> FindMatchesForClientAsync(Guid clientId, int maxResults = 25);

    /// <summary>Clients whose criteria a unit would satisfy.</summary>
    Task<List<ClientMatchDto>> FindClientsForPropertyAsync(PropertyKind kind, Guid propertyId, int maxResults = 25);

    /// <summary>Available catalogue units, searched without a client.</summary>
    Task<List<PropertyMatchDto>> SearchAvailableAsync(string? search = null, PropertyKind? kind = null, int maxResults = 60);

    /// <summary>Clients with at least one strong match.</summary>
    Task<List<ClientAlertDto>> FindStrongMatchesAsync(int minScore = 80, int maxClients = 10);
}
