using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.VatRates;

/// <summary>
/// Manages the VAT rate settings: list the configured rates, add a new rate from
/// a given date, and retire a rate.
/// </summary>
public class VatRatesTabViewModel : LazyLoadedViewModelBase
{
    private readonly IVatRateService _rates;

    /// <summary>
    /// Initializes a new instance of the <see cref="VatRatesTabViewModel"/> class.
    /// </summary>
    /// <param name="rates">The VAT rate service.</param>
    public VatRatesTabViewModel(IVatRateService rates)
    {
        _rates = rates;
        AddCommand = ReactiveCommand.CreateFromTask(AddAsync);
        RetireCommand = ReactiveCommand.CreateFromTask<VatRateRow>(RetireAsync);
        BeginLoading();
    }

    /// <summary>
    /// Gets the configured VAT rates.
    /// </summary>
    [Reactive]
    public List<VatRateRow> Rows { get; set; } = [];

    /// <summary>
    /// Gets or sets the percentage of the rate being added.
    /// </summary>
    [Reactive]
    public int NewPercent { get; set; } = 19;

    /// <summary>
    /// Gets or sets the display name of the rate being added.
    /// </summary>
    [Reactive]
    public string NewName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the date the rate being added becomes effective.
    /// Defaults to the next year boundary.
    /// </summary>
    [Reactive]
    public DateTime? NewEffectiveFrom { get; set; } = new DateTime(DateTime.Today.Year + 1, 1, 1);

    /// <summary>
    /// Gets or sets the status message shown after a save or an error.
    /// </summary>
    [Reactive]
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether the current message is an error.
    /// </summary>
    [Reactive]
    public bool IsMessageAnError { get; set; }

    /// <summary>
    /// Gets a value indicating whether a status message is displayed.
    /// </summary>
    public bool HasMessage => !string.IsNullOrEmpty(Message);

    /// <summary>
    /// Gets a command that adds a new VAT rate.
    /// </summary>
    public ReactiveCommand<Unit, Unit> AddCommand { get; }

    /// <summary>
    /// Gets a command that retires the rate in the given row.
    /// </summary>
    public ReactiveCommand<VatRateRow, Unit> RetireCommand { get; }

    protected override async Task OnLoadAsync()
    {
        await ReloadAsync();
    }

    private async Task ReloadAsync()
    {
        var all = await _rates.GetAllAsync();
        // Assigning a new list, rather than mutating the old one, is what raises the change
        // notification for the view.
        Rows = all.Select(r => new VatRateRow(r)).ToList();
        // Marks loading as complete; reached only after the rows have been replaced.
        Loaded(true);
    }

    private async Task AddAsync()
    {
        try
        {
            // A cleared date picker leaves null, which falls back to today.
            await _rates.AddAsync(NewPercent, NewName, NewEffectiveFrom ?? DateTime.Today);
            // The list is reloaded from the service rather than patched locally, so the rows
            // reflect whatever the service actually stored.
            await ReloadAsync();
            Report(LanguageLocalizer.Instance["VatRateAdded"], false);
        }
        catch (Exception ex)
        {
            // Any failure from the service or the reload is shown to the user instead of faulting
            // the command; the exception's own message is displayed unchanged.
            Report(ex.Message, true);
        }
    }

    private async Task RetireAsync(VatRateRow row)
    {
        try
        {
            // The retirement date is the day before the add form's effective date, so the retired
            // rate ends exactly where a rate added with the same date begins; with no date set, it
            // ends yesterday.
            await _rates.RetireAsync(row.Id, (NewEffectiveFrom ?? DateTime.Today).AddDays(-1));
            await ReloadAsync();
            Report(LanguageLocalizer.Instance["VatRateRetired"], false);
        }
        catch (Exception ex)
        {
            Report(ex.Message, true);
        }
    }

    private void Report(string message, bool isError)
    {
        Message = message;
        IsMessageAnError = isError;
        // HasMessage is computed and Fody only raises notifications for the properties it weaves,
        // so it must be raised by hand or the message area would not update.
        this.RaisePropertyChanged(nameof(HasMessage));
    }
}
