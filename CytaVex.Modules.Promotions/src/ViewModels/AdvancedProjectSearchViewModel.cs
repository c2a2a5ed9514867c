/*
 * Adds ReactiveUI routing to the shared advanced project search and handles the opening of
 * results. The base class receives the five application services and runs the search. It calls the
 * three overrides here when the user opens an apartment, premise or parking result. Each override
 * turns the result into an entity reference, made of a kind key and the DTO's id, and passes it to
 * the entity UI.
 */
using System;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Clients;
using CytaVex.Modularity;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes;
using CytaVex.Projects.Blocs.Floors.Appartments.Modes;
using ReactiveUI;

namespace CytaVex.Modules.Promotions.ViewModels;

/// <summary>
/// Écran « Recherche avancée » dédié aux promotions : résultats = Appartements / Locaux /
/// Places de parking correspondants. Hérite de <see cref="AdvancedProjectSearchViewModelBase"/>
/// pour le cœur du moteur ; seule l'ouverture du détail (apartment/local/parking)
/// est spécifique à cet écran.
/// </summary>
public class AdvancedProjectSearchViewModel : AdvancedProjectSearchViewModelBase, IRoutableViewModel
{
    public string UrlPathSegment { get; }

    public IScreen HostScreen { get; }

    public AdvancedProjectSearchViewModel(
        IProjectAppService projectAppService,
        IClientAppService clientAppService,
        IModeAppService modeAppService,
        IApartmentFacadeAppService apartmentFacadeAppService,
        IApartmentTypeAppService apartmentTypeAppService,
        IScreen? hostScreen = null)
        : base(projectAppService, clientAppService, modeAppService, apartmentFacadeAppService, apartmentTypeAppService)
    {
        // A host screen is required: leaving the argument out or passing null throws
        // ArgumentNullException at construction.
        HostScreen = hostScreen ?? throw new ArgumentNullException(nameof(hostScreen));
    }

    protected override async Task OpenApartmentAsync(
        CytaVex.Projects.Blocs.Floors.Appartments.Dtos.GetApartmentDto dto, Guid projectId)
    {
        // A null result opens nothing. IEntityUi is resolved from the application service provider
        // on every call, not cached, and receives the "apartment" kind with the DTO id.
        if (dto is null) return;
        await ApplicationServiceProvider.ResolveService<IEntityUi>()
            .OpenDetailAsync(new EntityRef("apartment", dto.Id), null);
    }

    protected override async Task OpenLocalAsync(
        CytaVex.Projects.Premises.Dtos.GetPremiseDto dto, Guid projectId)
    {
        if (dto is null) return;
        // Same path as apartments, keyed as "local".
        await ApplicationServiceProvider.ResolveService<IEntityUi>()
            .OpenDetailAsync(new EntityRef("local", dto.Id), null);
    }

    protected override async Task OpenParkingAsync(
        CytaVex.Projects.Parkings.Dtos.GetParkingDto dto, Guid projectId)
    {
        if (dto is null) return;
        // Same path again, keyed as "parking".
        await ApplicationServiceProvider.ResolveService<IEntityUi>()
            .OpenDetailAsync(new EntityRef("parking", dto.Id), null);
    }
}
