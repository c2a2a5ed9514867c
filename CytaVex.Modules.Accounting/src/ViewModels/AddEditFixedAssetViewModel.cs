using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>
///     The inline editor shown while creating or changing a fixed asset. It holds the
///     asset's details and the depreciation schedule derived from them, recomputed live
///     as the inputs change.
/// </summary>
public class AddEditFixedAssetViewModel : LazyLoadedViewModelBase
{
    private readonly IDepreciationService _assets;
    private FixedAssetDto? _edit;
    private Dictionary<int, decimal> _posted = new();

    public AddEditFixedAssetViewModel(
        IDepreciationService assets,
        FixedAssetEditorContext? context = null)
    {
        _assets = assets;
        _edit = context?.Edit;

        if (_edit is not null)
        {
            Label = _edit.Label;
            AcquisitionDate = _edit.AcquisitionDate;
            Cost = _edit.Cost;
            DurationYears = _edit.DurationYears;
        }

        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        DisposeCommand = ReactiveCommand.CreateFromTask(DisposeAsync);
        CancelCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<AddEditFixedAssetViewModel>(null));

        // Skip(1) drops the value WhenAnyValue emits on subscribe, so no schedule is built before
        // the posted amounts are loaded; OnLoadAsync does the first build. Throttle batches bursts
        // of edits into one rebuild 150 ms after the last change. It emits off the UI thread,
        // which is why ObserveOn is needed before the bound Schedule is replaced.
        this.WhenAnyValue(x => x.AcquisitionDate, x => x.Cost, x => x.DurationYears)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => RebuildSchedule());

        // CanSave is computed, so it needs this manual notification. A change to IsDisposed is
        // raised separately in DisposeAsync.
        this.WhenAnyValue(x => x.Label, x => x.Cost, x => x.DurationYears)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(CanSave)));

        BeginLoading();
    }

    protected override async Task OnLoadAsync()
    {
        if (_edit is not null)
        {
            var schedule = await _assets.GetScheduleAsync(_edit.Id);
            // This assumes one posted row per year. ToDictionary throws if two posted rows share a
            // year.
            _posted = schedule
                .Where(r => r.IsPosted)
                .ToDictionary(r => r.Year, r => r.PostedAmount);
        }

        RebuildSchedule();
    }

    public bool IsEdit => _edit is not null;
    public string EditorTitle => LanguageLocalizer.Instance[IsEdit ? "EditFixedAsset" : "AddFixedAsset"];

    [Reactive] public string Label { get; set; } = string.Empty;
    [Reactive] public DateTime? AcquisitionDate { get; set; } = DateTime.Today;

    [Reactive] public decimal? Cost { get; set; }

    [Reactive] public int DurationYears { get; set; } = 5;

    // ------------------------------------------------------------------
    // Schedule preview
    // ------------------------------------------------------------------
    [Reactive] public ObservableCollection<ScheduleRow> Schedule { get; set; } = new();
    public bool HasSchedule => Schedule.Count > 0;

    // ------------------------------------------------------------------
    // Disposal — only offered on an existing, still-active asset. Disposing it
    // recognises the gain or loss on whatever book value is still undepreciated.
    // ------------------------------------------------------------------
    public bool IsDisposed => _edit?.IsDisposed ?? false;
    public bool CanDispose => IsEdit && !IsDisposed;
    [Reactive] public DateTime? DisposalDate { get; set; } = DateTime.Today;
    [Reactive] public decimal DisposalPrice { get; set; }

    [Reactive] public string Message { get; set; } = string.Empty;
    public bool HasMessage => !string.IsNullOrWhiteSpace(Message);

    [Reactive] public string EditorError { get; set; } = string.Empty;
    public bool HasError => !string.IsNullOrWhiteSpace(EditorError);

    public bool CanSave => !string.IsNullOrWhiteSpace(Label)
        && Cost is > 0
        && DurationYears > 0
        && !IsDisposed;

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> DisposeCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    /// <summary>
    ///     Re-derives the schedule from the current inputs. Years already posted keep
    ///     their posted accrual — the stored figures, not the recomputed ones — so the
    ///     preview never lies about what the books already say.
    /// </summary>
    private void RebuildSchedule()
    {
        // "Cost is not > 0" catches both a null cost and a zero or negative cost.
        if (Cost is not > 0 || DurationYears <= 0 || AcquisitionDate is null)
        {
            // A new collection is assigned instead of clearing the old one, so the Schedule
            // property change fires. HasSchedule is derived and must be raised by hand.
            Schedule = new ObservableCollection<ScheduleRow>();
            this.RaisePropertyChanged(nameof(HasSchedule));
            return;
        }

        var years = Depreciation.Compute(Cost.Value, DurationYears, AcquisitionDate.Value);
        var rows = years.Select(y => new AssetScheduleRowDto
        {
            Year = y.Year,
            Dotation = y.Dotation,
            CumulativeEnd = y.CumulativeEnd,
            NetBookValue = y.NetBookValue,
            IsPosted = _posted.ContainsKey(y.Year),
            PostedAmount = _posted.GetValueOrDefault(y.Year),
        }).ToList();

        // A posted year the recomputation no longer produces (the asset was moved to
        // an earlier date, shortening the schedule) still belongs in the preview.
        foreach (var (year, amount) in _posted.Where(p => rows.All(r => r.Year != p.Key)))
            rows.Add(new AssetScheduleRowDto { Year = year, IsPosted = true, PostedAmount = amount });

        // Sorting places the appended posted-only rows in order. For example, posted years 2021
        // and 2022 added after a recomputed 2023 still come out as 2021, 2022, 2023.
        Schedule = new ObservableCollection<ScheduleRow>(rows.OrderBy(r => r.Year).Select(r => new ScheduleRow(r)));
        this.RaisePropertyChanged(nameof(HasSchedule));
    }

    private async Task DisposeAsync()
    {
        if (_edit is null || IsDisposed) return;

        EditorError = string.Empty;
        this.RaisePropertyChanged(nameof(HasError));

        try
        {
            // A cleared disposal date falls back to today.
            var result = await _assets.DisposeAsync(_edit.Id, DisposalDate ?? DateTime.Today, DisposalPrice);

            // A zero result uses the gain wording. Math.Abs shows only the magnitude, and the key
            // supplies the direction, so a result of -1,200 reads as a loss of 1,200.
            Message = string.Format(
                LanguageLocalizer.Instance[result.Result >= 0 ? "AssetDisposedGainFormat" : "AssetDisposedLossFormat"],
                Money.Format(result.NetBookValue),
                Money.Format(Math.Abs(result.Result)));
            this.RaisePropertyChanged(nameof(HasMessage));

            // The lifecycle flag lives on the asset, so refresh the in-memory copy.
            _edit = await _assets.GetAsync(_edit.Id) ?? _edit;
            // These properties all derive from _edit, so they are raised only after the refreshed
            // copy is in place.
            this.RaisePropertyChanged(nameof(IsDisposed));
            this.RaisePropertyChanged(nameof(CanDispose));
            this.RaisePropertyChanged(nameof(CanSave));
        }
        catch (Exception ex)
        {
            // The exception message is used as the localization key.
            EditorError = LanguageLocalizer.Instance[ex.Message];
            this.RaisePropertyChanged(nameof(HasError));
        }
    }

    private async Task SaveAsync()
    {
        // The commands have no canExecute, so each handler has to check its own precondition.
        if (!CanSave) return;

        EditorError = string.Empty;
        this.RaisePropertyChanged(nameof(HasError));

        try
        {
            // A new asset is sent with Guid.Empty as its Id.
            var saved = await _assets.SaveAsync(new FixedAssetDto
            {
                Id = _edit?.Id ?? Guid.Empty,
                Label = Label,
                AcquisitionDate = AcquisitionDate ?? DateTime.Today,
                Cost = Cost.GetValueOrDefault(),
                DurationYears = DurationYears,
            });

            // Reload so the displayed figures — and the posted-accrual overlay — come
            // from the same authority as the rest of the page.
            _edit = await _assets.GetAsync(saved.Id) ?? saved;
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception ex)
        {
            EditorError = LanguageLocalizer.Instance[ex.Message];
            this.RaisePropertyChanged(nameof(HasError));
        }
    }
}
