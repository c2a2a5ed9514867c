/*
 * Carries a profession's identifier and name for client classification.
 */
using CytaVex.Domain;
namespace CytaVex.Clients.Dtos;

public class ProfessionDto : EntityDto<Guid>
{
    public string Name { get; set; }
}
