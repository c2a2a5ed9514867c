/*
 * Opens apartments, premises ("local") and parkings in a sliding panel. OpenDetailAsync picks the
 * service matching the entity type, loads the unit by id, and builds that type's view model from
 * the unit and its ProjectId. It then hands the view model to the shared SlidingContentService. An
 * unknown type or a missing unit returns null without opening anything.
 */
using System.Collections.Generic;

using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Modularity;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Locals;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Parkings;

namespace CytaVex.Modules.Promotions;

public class ProjectUnitUiProvider : IEntityUiProvider
{
    public const string Apartment = "apartment";
    public const string Local = "local";
    public const string Parking = "parking";

    public IReadOnlyCollection<string> EntityTypes { get; } =
        new[] { Apartment, Local, Parking };

    private readonly Projects.Blocs.Floors.Appartments.IApartmentAppService _apartmentAppService;
    private readonly Projects.Premises.IPremiseAppService _premiseAppService;
    private readonly Projects.Parkings.IParkingAppService _parkingAppService;

    public ProjectUnitUiProvider(
        Projects.Blocs.Floors.Appartments.IApartmentAppService apartmentAppService,
        Projects.Premises.IPremiseAppService premiseAppService,
        Projects.Parkings.IParkingAppService parkingAppService)
    {
        _apartmentAppService = apartmentAppService;
        _premiseAppService = premiseAppService;
        _parkingAppService = parkingAppService;
    }

    /// <summary>
    /// "local" maps to the journal name "Premise", and any type not handled here gives null rather
    /// than a name.
    /// </summary>
    public string? JournalEntityNameOf(string entityType) => entityType switch
    {
        Apartment => "Apartment",
        Local => "Premise",
        Parking => "Parking",
        _ => null
    };

    public async Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
    {
        // Each case that reaches the panel assigns this; every other path returns before it is
        // read.
        object vm;

        switch (entity.EntityType)
        {
            case Apartment:
                var apt = await _apartmentAppService.GetAppartmentByIdAsync(entity.Id);
                if (apt == null) return null;
                // The ProjectId passed to the view model comes from the loaded DTO, not from the
                // entity reference.
                vm = (ApartmentViewModel)ApplicationServiceProvider.CreateInstance(
                    typeof(ApartmentViewModel), apt, apt.ProjectId);
                break;

            case Local:
                var local = await _premiseAppService.GetPremiseById(entity.Id);
                if (local == null) return null;
                vm = (LocalViewModel)ApplicationServiceProvider.CreateInstance(
                    typeof(LocalViewModel), local, local.ProjectId);
                break;

            case Parking:
                var park = await _parkingAppService.GetParkingByIdAsync(entity.Id);
                if (park == null) return null;
                vm = (ParkingViewModel)ApplicationServiceProvider.CreateInstance(
                    typeof(ParkingViewModel), park, park.ProjectId);
                break;

            default:
                // Types outside EntityTypes open nothing.
                return null;
        }

        // The panel is non-modal, closes on blur and keeps no history; the caller gets the
        // service's result rather than vm itself.
        return await SlidingContentService.Instance.OpenSlidingContentAsync(
            vm, isConnectedObservableCollection: false,
            isModal: false, closeOnBlur: true, keepHistory: false);
    }
}
