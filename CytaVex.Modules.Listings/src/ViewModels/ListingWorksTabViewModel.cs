/*
 * Hosts a listing's works view in a tab, building the works view model on load from the
 * construction UI host using the listing's id.
 */
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Chantier;
using CytaVex.Listings.Dtos;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Listings.ViewModels;

public class ListingWorksTabViewModel : LazyLoadedViewModelBase
{
    private readonly ListingDto _listing;

    public ListingWorksTabViewModel(ListingDto listing)
    {
        _listing = listing;
        BeginLoading();
    }

    [Reactive] public object? WorksVm { get; set; }

    protected override System.Threading.Tasks.Task OnLoadAsync()
    {
        WorksVm = ApplicationServiceProvider.ResolveService<IConstructionUiHost>()
            .CreateWorksViewModel(ListingCarrierProvider.Ref(_listing.Id));
        // Everything above runs synchronously, so the task below is already completed.
        Loaded(true);

        return System.Threading.Tasks.Task.CompletedTask;
    }
}
