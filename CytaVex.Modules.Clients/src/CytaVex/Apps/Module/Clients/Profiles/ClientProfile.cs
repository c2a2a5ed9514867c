/*
 * Mapster mapping registration class for client models; it currently configures no mappings.
 */
using Mapster;
using CytaVex.Clients.Dtos;
using CytaVex.Apps.Module.Clients.Models;

namespace CytaVex.Apps.Module.Clients.Profiles;

public partial class ClientProfile : IRegister
{
    public ClientProfile()
    {
    }
}
