/*
 * Lists the leases the service returns for this listing, with each lease's overdue amount, a total
 * and flags for the view. Loading is deferred through BeginLoading to OnLoadAsync.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Rentals;
using CytaVex.Listings.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CytaVex.Modules.Listings.ViewModels;

/// <summary>
/// Onglet Locations de la fiche d'un bien : les baux rattachés au bien, avec l'impayé de chacun.
/// </summary>
public class ListingLeasesTabViewModel : LazyLoadedViewModelBase
{
    private readonly ILeaseAppService _leases;
    private readonly ListingDto _listing;

    public ListingLeasesTabViewModel(ILeaseAppService leases, ListingDto listing)
    {
        Rows = new List<ListingLeaseRow>();
        _leases = leases;
        _listing = listing;
        BeginLoading();
    }

    [Reactive] public List<ListingLeaseRow> Rows { get; set; }

    /// <summary>
    /// This and the two properties below are recomputed only when OnLoadAsync raises them after
    /// replacing Rows.
    /// </summary>
    public bool HasRows => Rows.Count > 0;

    public string OverdueTotalText => Money.Format(Rows.Sum(row => row.Dto.OverdueTotal));

    /// <summary>
    /// True only if at least one lease has a strictly positive overdue amount.
    /// </summary>
    public bool HasOverdue => Rows.Any(row => row.Dto.OverdueTotal > 0);

    protected override async Task OnLoadAsync()
    {
        // No exception is caught here, so a failed fetch leaves Rows empty and Loaded uncalled.
        var leases = await _leases.GetAllAsync(listingId: _listing.Id);
        Rows = leases.Select(dto => new ListingLeaseRow(dto)).ToList();
        this.RaisePropertyChanged(nameof(HasRows));
        this.RaisePropertyChanged(nameof(HasOverdue));
        this.RaisePropertyChanged(nameof(OverdueTotalText));
        Loaded();
    }
}
