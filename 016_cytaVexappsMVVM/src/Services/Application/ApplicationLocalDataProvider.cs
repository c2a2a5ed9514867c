using Abp.Authorization.Users;
using cytaVex.MultiTenancy;
using cytaVex.Authorization.Users;
using cytaVex.Projects;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos;
using cytaVex.Projects.Blocs.Floors.Appartments.Modes.Dtos;
using cytaVex.Repositories.Authentication.Dto;

namespace cytaVex.apps.MVVM.Services.Application;

/// <summary>
/// Process-wide static cache of lookup lists and the login result. Every property stays null until
/// something assigns it, and access is not synchronized.
/// </summary>
public static class ApplicationLocalDataProvider
{
    public static List<GetApartmentTypeDto> ApartmentTypes { get; set; }
    public static List<GetApartmentFacadeDto> ApartmentFacades { get; set; }
    public static List<ApartmentFacade> GetAllFacadesFromDBOrignal { get; set; }

    public static List<GetModeDto> Modes { get; set; }

    public static List<GetUserPermissionsDto> Permissions { get; set; }
        
    public static AbpLoginResult<Tenant, User> LoginResult { get; set; }

    public static string ButtonClick { get; set; }
}
