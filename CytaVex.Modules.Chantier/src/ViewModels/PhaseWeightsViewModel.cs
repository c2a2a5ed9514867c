/*
 * Edits the percentage weight of every phase of one site and saves them together. OnLoadAsync
 * fetches the phases, wraps each in a PhaseWeightRow and watches its Weight so that Recount keeps
 * TotalText and IsTotalValid current. SaveAsync checks the same sum again, sends all weights keyed
 * by phase id, and closes the editor on success; a service error is shown translated through
 * Message.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Carriers;
using CytaVex.Chantier;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>Where the editor begins — one construction site.</summary>
public sealed record PhaseWeightsContext(CarrierRef Site);

/// <summary>One editable phase weight.</summary>
public class PhaseWeightRow : ReactiveObject
{
    /// <summary>
    /// Key of the dictionary sent on save.
    /// </summary>
    public required Guid Id { get; init; }

    public required string Name { get; init; }

    /// <summary>
    /// Reactive so that the per-row subscription sees each edit.
    /// </summary>
    [Reactive] public decimal Weight { get; set; }
}

/// <summary>
/// The breakdown the site progress is computed from.
/// </summary>
/// <remarks>
/// A site's phases carry a weight in percent and those weights sum to 100.
/// The sum is checked before saving; an error raised at save is shown
/// translated.
/// </remarks>
public class PhaseWeightsViewModel : LazyLoadedViewModelBase
{
    private readonly IConstructionAppService _construction;
    private readonly PhaseWeightsContext _context;

    public PhaseWeightsViewModel(IConstructionAppService construction, PhaseWeightsContext context)
    {
        _construction = construction;
        _context = context;

        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CloseCommand = ReactiveCommand.Create(
            () => SlidingContentService.Instance.CloseSlidingContent<PhaseWeightsViewModel>());

        BeginLoading();
    }

    /// <summary>
    /// Replaced as a whole on load; the reactive setter tells the view about the new collection.
    /// </summary>
    [Reactive] public ObservableCollection<PhaseWeightRow> Rows { get; set; } = new();

    [Reactive] public string TotalText { get; set; } = string.Empty;

    [Reactive] public bool IsTotalValid { get; set; }

    [Reactive] public string? Message { get; set; } = string.Empty;

    public bool HasMessage => !string.IsNullOrEmpty(Message);

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    protected override async Task OnLoadAsync()
    {
        var phases = await _construction.GetPhasesAsync(_context.Site);
        Rows = new ObservableCollection<PhaseWeightRow>(phases.Select(phase => new PhaseWeightRow
        {
            Id = phase.Id,
            Name = phase.Name,
            Weight = phase.Weight,
        }));

        foreach (var row in Rows)
        {
            // A typed number fires on every keystroke; the recount waits for
            // a pause.
            row.WhenAnyValue(x => x.Weight)
                .Throttle(TimeSpan.FromMilliseconds(100))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => Recount());
        }

        // Called directly so the total is shown at once instead of after the throttled
        // subscriptions fire.
        Recount();
        Loaded();
    }

    private decimal Total() => Rows.Sum(row => row.Weight);

    private void Recount()
    {
        var total = Total();
        // A tolerance of 0.01 accepts rounding: 33.33 + 33.33 + 33.33 = 99.99 is valid, while
        // 99.98 is not.
        IsTotalValid = Math.Abs(total - 100m) <= 0.01m;
        // "0.##" shows at most two decimals, e.g. 33.333 appears as "33.33".
        TotalText = string.Format(LanguageLocalizer.Instance["PhaseWeightsTotalFormat"], total.ToString("0.##"));
    }

    private async Task SaveAsync()
    {
        var total = Total();
        // Recomputed from the rows instead of reading IsTotalValid, which can lag up to 100 ms
        // behind typing.
        if (Math.Abs(total - 100m) > 0.01m)
        {
            Message = string.Format(LanguageLocalizer.Instance["PhaseWeightsSumErrorFormat"], total.ToString("0.##"));
            this.RaisePropertyChanged(nameof(HasMessage));
            return;
        }

        try
        {
            // Duplicate row ids would make ToDictionary throw, which lands in the catch below.
            await _construction.SetPhaseWeightsAsync(
                _context.Site, Rows.ToDictionary(row => row.Id, row => row.Weight));
            SlidingContentService.Instance.CloseSlidingContent<PhaseWeightsViewModel>(this);
        }
        catch (Exception exception)
        {
            // The exception message is looked up as a localization key; HasMessage is then raised
            // by hand because it is computed.
            Message = LanguageLocalizer.Instance[exception.Message];
            this.RaisePropertyChanged(nameof(HasMessage));
        }
    }
}
