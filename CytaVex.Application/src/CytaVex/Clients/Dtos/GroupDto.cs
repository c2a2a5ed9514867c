/*
 * Carries a client group's identifier and name for lookups.
 */
using CytaVex.Domain;
namespace CytaVex.Clients.Dtos;

public class GroupDto : EntityDto<Guid>
{
    public string Name { get; set; }
}
