/*
 * Holds the input for creating a floor, which AutoMapper maps to Floor, and fills in its apartment
 * list at construction. The constructor gets the first apartment type and the first facade from
 * services resolved through IocManager.Instance. Those services must therefore be registered
 * before any instance is created.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Abp.AutoMapper;
using Abp.Dependency;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes;
using cytaVex.Projects.Blocs.Floors.Appartments.Dtos;

namespace cytaVex.Projects.Blocs.Floors.Dtos;
[AutoMapTo(typeof(Floor))]
public class CreateFloorDto
{
    public CreateFloorDto()
    {
        var apartmentType = IocManager.Instance.Resolve<IApartmentTypeAppService>().GetFirstOrDefault();
        var apartmetFaceId = IocManager.Instance.Resolve<IApartmentFacadeAppService>().GetFirstOrDefault();


        // If either lookup returns null, the list starts empty, so no apartment refers to a type
        // or facade id that does not exist.
        if (apartmentType == null || apartmetFaceId == null)
        {
            Apartments = new List<CreateApartmentDto>();
            return;
        }

        Apartments = new List<CreateApartmentDto>() {

            new CreateApartmentDto (){Name = "Appartment 1",Description = "Appartment 1 Description",Size= 123.5,Price = 1.5m,ApartmentTypeId = apartmentType.Id,ApartmentFacadeId = apartmetFaceId.Id},
            new CreateApartmentDto (){Name = "Appartment 2",Description = "Appartment 2 Description",Size= 223.5,Price = 2.5m,ApartmentTypeId = apartmentType.Id,ApartmentFacadeId = apartmetFaceId.Id},

        };

    }
    public string Name { get; set; }
    public List<CreateApartmentDto> Apartments { get; set; }

}
