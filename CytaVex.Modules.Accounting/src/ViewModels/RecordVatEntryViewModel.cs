/*
 * Records a single VAT entry, a sale or a purchase, straight in the journal. OnLoadAsync loads the
 * rates in force on the date, the chart and the supplier names, then fills the account pickers for
 * the current side. The first save looks for invoices that resemble the entry. If any are found,
 * they are shown and the button turns into "record anyway". A later save posts without checking
 * again. Any change to the amount, rate, side or date resets that check.
 */
using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Suppliers;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>A VAT rate in force on the entry's date.</summary>
public sealed record VatRateOption(int Percent)
{
    /// <summary>
    /// For example, a rate of 20 is labelled "20 %".
    /// </summary>
    public string Label => Percent + " %";
}

/// <summary>An invoice that may already carry the VAT being recorded, and why it looks alike.</summary>
public sealed class VatOverlapRow(VatOverlapDto dto)
{
    public VatOverlapDto Dto { get; } = dto;
    /// <summary>
    /// A blank invoice number is replaced by a localized placeholder; the amounts are formatted
    /// exactly.
    /// </summary>
    public string Text => string.Format(LanguageLocalizer.Instance["VatOverlapLineFormat"],
        string.IsNullOrWhiteSpace(Dto.Number) ? LanguageLocalizer.Instance["VatOverlapNoNumber"] : Dto.Number,
        Dto.Date.ToString("dd/MM/yyyy"), Money.Exact(Dto.NetAmount), Money.Exact(Dto.VatAmount));
    /// <summary>
    /// The reason's enum name picks its localized explanation key.
    /// </summary>
    public string ReasonText => LanguageLocalizer.Instance["VatOverlapReason_" + Dto.Reason];
}

/// <summary>
/// Records one VAT entry straight in the journal, a sale (revenue / customer) or a purchase
/// (expense / supplier). Invoices of the month that look alike are shown first, and the entry
/// is posted only once the user records it anyway.
/// </summary>
public class RecordVatEntryViewModel : LazyLoadedViewModelBase
{
    private readonly IVatAppService _vat;
    private readonly IVatRateService _rates;
    private readonly IAccountAppService _accounts;
    private readonly ISupplierAppService _suppliers;
    private List<AccountOption> _chart = [];
    /// <summary>
    /// True once the look-alike check has run for the current values of the entry.
    /// </summary>
    private bool _overlapsShown;

    public RecordVatEntryViewModel(IVatAppService vat, IVatRateService rates, IAccountAppService accounts,
        ISupplierAppService suppliers)
    {
        _vat = vat;
        _rates = rates;
        _accounts = accounts;
        _suppliers = suppliers;
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CloseCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<RecordVatEntryViewModel>(null));
        // Skip(1) leaves out the initial value; later side changes refill the account pickers for
        // the new side.
        this.WhenAnyValue(vm => vm.IsSale).Skip(1).Subscribe(_ => FillAccounts());
        // This also fires once at construction. Each change clears the shown look-alikes and
        // re-raises the computed properties, which ReactiveUI does not track on its own.
        this.WhenAnyValue(vm => vm.RecordNet, vm => vm.RecordRate, vm => vm.IsSale, vm => vm.RecordDate)
            .Subscribe(_ =>
            {
                // A changed entry is checked again for look-alike invoices.
                _overlapsShown = false;
                Overlaps = [];
                Raise(nameof(VatPreviewText), nameof(HasOverlaps), nameof(SaveLabel), nameof(IsPurchase));
            });
        BeginLoading();
    }

    [Reactive] public bool IsSale { get; set; } = true;
    public bool IsPurchase => !IsSale;
    [Reactive] public DateTime? RecordDate { get; set; } = DateTime.Today;
    [Reactive] public List<VatRateOption> Rates { get; set; } = [];
    [Reactive] public VatRateOption? RecordRate { get; set; }
    [Reactive] public decimal? RecordNet { get; set; }
    /// <summary>
    /// The preview stays empty until the amount is above zero and a rate is chosen.
    /// </summary>
    public string VatPreviewText => RecordNet is > 0 && RecordRate is { } rate
        ? Money.Exact(IVatAppService.VatOn(RecordNet.Value, rate.Percent))
        : string.Empty;

    public string ResultAccountLabel => LanguageLocalizer.Instance[IsSale ? "RevenueAccount" : "ExpenseAccount"];
    public string CounterpartLabel => LanguageLocalizer.Instance[IsSale ? "ReceivableAccount" : "PayableAccount"];
    [Reactive] public List<AccountOption> ResultAccounts { get; set; } = [];
    [Reactive] public AccountOption? RecordResultAccount { get; set; }
    [Reactive] public List<AccountOption> CounterpartAccounts { get; set; } = [];
    [Reactive] public AccountOption? RecordCounterpart { get; set; }
    [Reactive] public List<string> Suppliers { get; set; } = [];
    [Reactive] public string? RecordSupplier { get; set; }
    [Reactive] public string RecordReference { get; set; } = string.Empty;
    [Reactive] public string RecordDescription { get; set; } = string.Empty;

    [Reactive] public List<VatOverlapRow> Overlaps { get; set; } = [];
    public bool HasOverlaps => Overlaps.Count > 0;
    public string SaveLabel => LanguageLocalizer.Instance[HasOverlaps ? "RecordAnyway" : "Save"];
    [Reactive] public string RecordError { get; set; } = string.Empty;

    /// <summary>Set once the entry is posted.</summary>
    public bool IsRecorded { get; private set; }

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    protected override async Task OnLoadAsync()
    {
        // Rates are read once, for the date shown at load time. A later date change does not
        // reload them.
        Rates = (await _rates.GetRatesOnAsync(RecordDate ?? DateTime.Today)).Select(rate => new VatRateOption(rate)).ToList();
        // The highest rate is chosen by default.
        RecordRate = Rates.OrderByDescending(rate => rate.Percent).FirstOrDefault();
        _chart = (await _accounts.GetChartAsync()).Select(a => new AccountOption(a.Id, a.Code, a.Name)).ToList();
        Suppliers = (await _suppliers.GetShortSuppliersListAsync()).Select(s => s.Name).OrderBy(n => n).ToList();
        FillAccounts();
    }

    /// <summary>Sales offer class 7 and customer accounts; purchases class 6 and supplier accounts.</summary>
    private void FillAccounts()
    {
        // Result accounts are codes starting with 7 for sales and 6 for purchases. Counterparts
        // start with 41 for sales and 40 for purchases.
        ResultAccounts = _chart.Where(a => a.Code.StartsWith(IsSale ? "7" : "6")).ToList();
        CounterpartAccounts = _chart.Where(a => a.Code.StartsWith(IsSale ? "41" : "40")).ToList();
        // Refilling resets both choices to the first matching account, replacing any earlier pick.
        RecordResultAccount = ResultAccounts.FirstOrDefault();
        RecordCounterpart = CounterpartAccounts.FirstOrDefault();
        Raise(nameof(ResultAccountLabel), nameof(CounterpartLabel), nameof(IsPurchase));
    }

    private async Task SaveAsync()
    {
        RecordError = string.Empty;
        // Incomplete input is refused before any service call, without marking the look-alike
        // check as done.
        if (RecordNet is not > 0 || RecordRate is null || RecordResultAccount is null || RecordCounterpart is null)
        {
            RecordError = LanguageLocalizer.Instance["RecordVatEntryIncomplete"];
            return;
        }
        var date = RecordDate ?? DateTime.Today;
        try
        {
            // On the first pass the flag is set before the query, so the next press posts even
            // when look-alikes were found. With no look-alikes, the entry is posted in this same
            // press.
            if (!_overlapsShown)
            {
                _overlapsShown = true;
                // A blank reference is sent as null so it does not take part in the search.
                Overlaps = (await _vat.FindOverlapsAsync(date, RecordNet.Value, RecordRate.Percent, IsSale,
                    string.IsNullOrWhiteSpace(RecordReference) ? null : RecordReference)).Select(o => new VatOverlapRow(o)).ToList();
                Raise(nameof(HasOverlaps), nameof(SaveLabel));
                if (HasOverlaps) return;
            }
            // Purchases prefix the supplier name. TrimEnd removes the separator when the
            // description is empty, so "Acme — " becomes "Acme".
            var description = IsPurchase && !string.IsNullOrWhiteSpace(RecordSupplier)
                ? $"{RecordSupplier} — {RecordDescription}".TrimEnd(' ', '—')
                : RecordDescription;
            if (IsSale)
                await _vat.PostSaleAsync(date, RecordNet.Value, RecordRate.Percent, RecordResultAccount.Id,
                    RecordCounterpart.Id, description, RecordReference);
            else
                await _vat.PostPurchaseAsync(date, RecordNet.Value, RecordRate.Percent, RecordResultAccount.Id,
                    RecordCounterpart.Id, description, RecordReference);
            // IsRecorded is set only after the service posted without throwing.
            IsRecorded = true;
            SlidingContentService.Instance.CloseSlidingContent<RecordVatEntryViewModel>(this);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Saisie d'une écriture de TVA");
            // The failure is logged, and its message is used as a localization key.
            RecordError = LanguageLocalizer.Instance[ex.Message];
        }
    }

    /// <summary>
    /// Raises change notices for computed properties that ReactiveUI does not track.
    /// </summary>
    private void Raise(params string[] names)
    {
        foreach (var name in names) this.RaisePropertyChanged(name);
    }
}
