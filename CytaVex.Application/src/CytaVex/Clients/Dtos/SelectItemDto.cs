/*
 * Minimal identifier and name pair, with no base entity type.
 */
namespace CytaVex.Clients.Dtos;

public class SelectItemDto
{
    public Guid Id { get; set; }
    public string Name { get; set; }
}
