/*
 * Façade read model, plus the short DTO that apartment types also use.
 */
using CytaVex.Enums;

namespace CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;

public class GetApartmentFacadeDto : EntityDto<Guid>
{
    public string? Name { get; set; }
    public string? Description { get; set; }
    public DateTime CreationTime { get; set; }
}

/// <summary>
/// A null Id means add in AddOrUpdateAsync. Type marks each row in the short lists as either Facade
/// or Type.
/// </summary>
public class GetAppartmentSettingShortDto
{
    public Guid? Id { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public DateTime CreationTime { get; set; }
    public EnumAppartmentSetting Type {get;set;}
}
