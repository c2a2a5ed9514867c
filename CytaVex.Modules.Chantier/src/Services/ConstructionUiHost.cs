/*
 * Builds the site works view model for one carrier through the application service provider,
 * passing a site works context that wraps that carrier.
 */
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Carriers;
using CytaVex.Chantier;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Services;

public sealed class ConstructionUiHost : IConstructionUiHost
{
    public object CreateWorksViewModel(CarrierRef carrier)
        => ApplicationServiceProvider.CreateInstance(typeof(SiteWorksViewModel), new SiteWorksContext(carrier));
}
