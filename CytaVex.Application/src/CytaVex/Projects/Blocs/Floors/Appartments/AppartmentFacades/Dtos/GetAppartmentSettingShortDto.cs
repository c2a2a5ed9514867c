/*
 * Short item for apartment settings. A null Id makes AddOrUpdateAsync insert a new facade, and
 * Type labels the setting kind.
 */
using cytaVex.Enums;
using System;

namespace cytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos
{
    public class GetAppartmentSettingShortDto
    {
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime CreationTime { get; set; }
        public EnumAppartmentSetting Type { get; set; }
    }
}
