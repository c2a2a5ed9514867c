using System.Collections.Generic;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.Modes.Dtos;

namespace CytaVex.Modules.Promotions.Services;

/// <summary>
/// Shared project reference lists. They back dropdowns and lookups inside the
/// project editor.
/// </summary>
public static class ProjectReferenceData
{
    /// <summary>
    /// These are process-wide mutable lists. Every editor reads the same instances, and they stay
    /// empty until assigned.
    /// </summary>
    public static List<GetApartmentTypeDto> ApartmentTypes { get; set; } = new();
    public static List<GetApartmentFacadeDto> ApartmentFacades { get; set; } = new();
    public static List<ApartmentFacade> GetAllFacadesFromDBOrignal { get; set; } = new();
    public static List<GetModeDto> Modes { get; set; } = new();
}
