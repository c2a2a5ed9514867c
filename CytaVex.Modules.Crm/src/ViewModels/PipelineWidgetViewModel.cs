/*
 * Loads the deal pipeline and the conversion figures from the deal service and exposes them as
 * bindable values for a dashboard widget. The constructor calls BeginLoading, OnLoadAsync forwards
 * to LoadAsync, and RefreshCommand runs that same load. Each load replaces the stage collection
 * and every figure instead of editing them in place.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Crm;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>Dashboard widget: the deal pipeline by stage with the open value and the win rate.</summary>
public class PipelineWidgetViewModel : LazyLoadedViewModelBase
{
    private readonly IDealAppService _deals;

    public PipelineWidgetViewModel(IDealAppService deals)
    {
        _deals = deals;
        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        BeginLoading();
    }

    [Reactive] public ObservableCollection<DealPipelineColumn> Stages { get; set; } = new();
    [Reactive] public bool HasDeals { get; set; }
    [Reactive] public int OpenCount { get; set; }
    [Reactive] public string OpenValueText { get; set; } = string.Empty;
    [Reactive] public string WinRateText { get; set; } = "—";

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    protected override Task OnLoadAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        // The two service calls run one after the other, and nothing is assigned until both have
        // returned.
        var pipeline = await _deals.GetPipelineAsync();
        var conversion = await _deals.GetConversionAsync();
        Stages = new ObservableCollection<DealPipelineColumn>(pipeline.Select(p => new DealPipelineColumn(p)));
        // False when every stage has a count of zero, so stages listed with no deals still show
        // the widget as empty.
        HasDeals = pipeline.Any(p => p.Count > 0);
        OpenCount = conversion.Open;
        OpenValueText = Money.Format(conversion.OpenValue);
        // Without a closed deal there is no rate to show.
        WinRateText = conversion.Won + conversion.Lost == 0
            ? "—"
            : conversion.WinRate.ToString("P0", LanguageLocalizer.Instance.Culture);
    }
}
