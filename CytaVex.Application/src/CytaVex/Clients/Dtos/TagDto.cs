/*
 * Carries a tag's identifier, name and optional color value.
 */
using CytaVex.Domain;
namespace CytaVex.Clients.Dtos;

public class TagDto : EntityDto<Guid>
{
    public string Name { get; set; }

    public string? Color { get; set; }
}
