/*
 * Opens the full detail view of an apartment, premise or parking picked from the advanced search
 * results; searching and filtering stay in the base class. All three overrides take the same path.
 * Each ignores a null row, loads the full record by the row's id, builds the matching view model
 * through the service provider from that record and the project id, then shows it as sliding
 * content. The cast after creation assumes the provider returns an instance of the requested type.
 */
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Clients;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Locals;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Parkings;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.Modes;
using CytaVex.Projects.Parkings;
using CytaVex.Projects.Parkings.Dtos;
using CytaVex.Projects.Premises;
using CytaVex.Projects.Premises.Dtos;
using System;
using System.Threading.Tasks;

namespace CytaVex.Modules.Promotions.ViewModels.ProjectsList;

/// <summary>
/// Recherche avancée — variante pour l'onglet « Recherche ». La recherche et les filtres
/// viennent de <see cref="AdvancedProjectSearchViewModelBase"/>.
///
/// Ouvrir un lot passe par <see cref="ApplicationServiceProvider.CreateInstance"/> et monte
/// dans le contenu glissant.
/// </summary>
public class AdvancedProjectSearchTabViewModel : AdvancedProjectSearchViewModelBase
{
    /// <summary>
    /// These three lot services are used only to reload full records when a result is opened; the
    /// other five services are passed to the base class.
    /// </summary>
    private readonly IApartmentAppService _apartmentAppService;
    private readonly IParkingAppService _parkingAppService;
    private readonly IPremiseAppService _premiseAppService;

    public AdvancedProjectSearchTabViewModel(
        IApartmentAppService apartmentAppService,
        IParkingAppService parkingAppService,
        IPremiseAppService premiseAppService,
        IProjectAppService projectAppService,
        IClientAppService clientAppService,
        IModeAppService modeAppService,
        IApartmentFacadeAppService apartmentFacadeAppService,
        IApartmentTypeAppService apartmentTypeAppService)
        : base(projectAppService, clientAppService, modeAppService, apartmentFacadeAppService, apartmentTypeAppService)
    {
        _apartmentAppService = apartmentAppService;
        _parkingAppService = parkingAppService;
        _premiseAppService = premiseAppService;
    }

    protected override async Task OpenApartmentAsync(GetApartmentDto dto, Guid projectId)
    {
        // A null row returns at once, so no panel opens.
        if (dto == null) return;
        // The search row is only a summary, so the detail view gets a record fetched fresh by id.
        var current = await _apartmentAppService.GetAppartmentByIdAsync(dto.Id);
        // The new view model is given the loaded record and the project id as its creation
        // arguments.
        var apartmentVM = (ApartmentViewModel)ApplicationServiceProvider.CreateInstance(typeof(ApartmentViewModel), current, projectId);
        // All three lot kinds open their panel with the same four flag values.
        await SlidingContentService.Instance.OpenSlidingContentAsync<ApartmentViewModel>(apartmentVM, true, false, true, false);
    }

    protected override async Task OpenLocalAsync(GetPremiseDto dto, Guid projectId)
    {
        if (dto == null) return;
        // Premises use the same fetch-then-create path as apartments, through the premise service.
        var current = await _premiseAppService.GetPremiseById(dto.Id);
        var localVM = (LocalViewModel)ApplicationServiceProvider.CreateInstance(typeof(LocalViewModel), current, projectId);
        await SlidingContentService.Instance.OpenSlidingContentAsync<LocalViewModel>(localVM, true, false, true, false);
    }

    protected override async Task OpenParkingAsync(GetParkingDto dto, Guid projectId)
    {
        if (dto == null) return;
        // Parkings follow the same path, and the opened panel type matches the view model created
        // above.
        var current = await _parkingAppService.GetParkingByIdAsync(dto.Id);
        var parkingVM = (ParkingViewModel)ApplicationServiceProvider.CreateInstance(typeof(ParkingViewModel), current, projectId);
        await SlidingContentService.Instance.OpenSlidingContentAsync<ParkingViewModel>(parkingVM, true, false, true, false);
    }
}
