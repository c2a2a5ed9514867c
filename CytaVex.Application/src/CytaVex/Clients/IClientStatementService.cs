/*
 * Declares building a client statement DTO from a client id, and opening it.
 */
using System;
using System.Threading.Tasks;

namespace CytaVex.Clients;

/// <summary>The owner-facing account statement.</summary>
public interface IClientStatementService
{
    Task<ClientStatementDto> BuildAsync(Guid clientId);
    Task OpenAsync(Guid clientId);
}
