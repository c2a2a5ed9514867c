/*
 * Lists the deals that point to one property, fixed by kind and id at construction, and totals the
 * amount of the open ones. Loading and refresh share LoadAsync. Opening a deal shows its detail
 * and then reloads, so changes made there appear in the list. A failure while opening shows the
 * exception message, looked up in the localizer.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Crm;
using CytaVex.Modularity;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>A property record's leads: the deals that name this property.</summary>
public class PropertyLeadsViewModel : LazyLoadedViewModelBase
{
    private readonly IDealAppService _deals;
    private readonly IEntityUi _entityUi;
    private readonly PropertyKind _kind;
    private readonly Guid _propertyId;

    public PropertyLeadsViewModel(IDealAppService deals, IEntityUi entityUi, PropertyKind kind, Guid propertyId)
    {
        _deals = deals;
        _entityUi = entityUi;
        _kind = kind;
        _propertyId = propertyId;
        OpenCommand = ReactiveCommand.CreateFromTask<DealRow>(OpenAsync);
        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        BeginLoading();
    }

    [Reactive] public ObservableCollection<DealRow> Deals { get; set; } = new();
    [Reactive] public bool HasDeals { get; set; }
    [Reactive] public string OpenValueText { get; set; } = string.Empty;

    public ReactiveCommand<DealRow, Unit> OpenCommand { get; }
    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    protected override Task OnLoadAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        // The list is built once and reused for the collection, the empty flag and the total.
        var rows = (await _deals.GetDealsForPropertyAsync(_kind, _propertyId)).Select(d => new DealRow(d)).ToList();
        Deals = new ObservableCollection<DealRow>(rows);
        HasDeals = rows.Count > 0;
        // Only open deals count, and a missing amount counts as zero: open deals of 1000, 500 and
        // no amount, plus a won deal of 2000, give 1500.
        OpenValueText = Money.Format(rows.Where(r => r.IsOpen).Sum(r => r.Dto.Amount ?? 0m));
    }

    private async Task OpenAsync(DealRow row)
    {
        // A null row, or a CanOpen that refuses the "deal" kind, makes the command do nothing.
        if (row is null || !_entityUi.CanOpen("deal")) return;
        try
        {
            await _entityUi.OpenDetailAsync(new EntityRef("deal", row.Dto.Id));
            // The reload happens only after the detail call has finished without throwing.
            await LoadAsync();
        }
        catch (Exception ex) { DisplayError(LanguageLocalizer.Instance[ex.Message]); }
    }
}
