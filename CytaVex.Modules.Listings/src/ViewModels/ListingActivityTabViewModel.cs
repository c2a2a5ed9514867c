/*
 * Runs the activity tab for one listing. On lazy load it asks the party activity host for an
 * activity view model scoped to the listing. Its two commands open a logging panel for either a
 * visit or an owner exchange, and the activity view model is rebuilt only when that panel returns
 * a result.
 */
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Crm;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive;
using App = CytaVex.Apps.MVVM.Services.Application.ApplicationServiceProvider;

namespace CytaVex.Modules.Listings.ViewModels;

public class ListingActivityTabViewModel : LazyLoadedViewModelBase
{
    private readonly ListingDto _listing;
    public ListingActivityTabViewModel(ListingDto listing)
    {
        _listing = listing;
        // Both commands go through LogAsync and differ only in the log kind placed in the panel
        // context.
        LogVisitCommand = ReactiveCommand.CreateFromTask(() => LogAsync(ListingLogKind.Visit));
        LogOwnerExchangeCommand = ReactiveCommand.CreateFromTask(() => LogAsync(ListingLogKind.OwnerExchange));
        BeginLoading();
    }
    [Reactive] public object? ActivityVm { get; set; }
    /// <summary>An owner exchange can only be logged with the listing's owner.</summary>
    public bool HasOwner => _listing.ClientId.HasValue;
    public ReactiveCommand<Unit, Unit> LogVisitCommand { get; }
    public ReactiveCommand<Unit, Unit> LogOwnerExchangeCommand { get; }

    protected override Task OnLoadAsync()
    {
        Reload();
        Loaded();
        return Task.CompletedTask;
    }

    private void Reload()
    {
        ActivityVm = App.ResolveService<IPartyActivityHost>().CreateSubjectActivityViewModel(ActivitySubjectType.Listing, _listing.Id);
    }

    private async Task LogAsync(ListingLogKind kind)
    {
        try
        {
            var vm = (LogListingVisitViewModel)App.CreateInstance(typeof(LogListingVisitViewModel), new ListingLogContext(_listing, kind));
            var result = await Apps.MVVM.Services.Data.SlidingContentService.Instance.OpenSlidingContentAsync<LogListingVisitViewModel>(vm, false, false, true, true);
            // A null result means the panel closed without saving, so the current activity view
            // model is kept.
            if (result is null)
            {
                return;
            }
            Reload();
        }
        catch (Exception exception)
        {
            // Failures are logged with the listing id and then shown to the user through the
            // localizer, using the exception message as the lookup key.
            AppLog.Error(exception, "Consignation sur l'annonce {ListingId}", _listing.Id);
            DisplayError(LanguageLocalizer.Instance[exception.Message]);
        }
    }
}
