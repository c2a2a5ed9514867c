/*
 * Shows the VAT return of a year month by month, the G50 declaration of the chosen month and the
 * accounting lock. OnLoadAsync reads the lock date first, because each month row needs it, then
 * the year's figures, then the G50 of the chosen month. Moving within a year refetches only the
 * G50, while a new year reloads everything. The G50 can be printed or exported, and the year
 * exported to CSV. Locking sets the company's lock date to the chosen month's last day and
 * reloads. Many properties are computed, so their change notices are raised by hand after each
 * load.
 */
using System.Globalization;
using System.Reactive;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Company;
using CytaVex.Print.Documents;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>One month of the VAT return: collected, deductible and what is payable (or a credit).</summary>
public sealed class VatMonthRow(VatDeclarationDto dto, bool isLocked)
{
    public VatDeclarationDto Dto { get; } = dto;
    /// <summary>
    /// The month name is formatted in the localizer's culture, then title-cased with the current
    /// culture's rules.
    /// </summary>
    public string MonthName => CultureInfo.CurrentCulture.TextInfo.ToTitleCase(
        new DateTime(Dto.Year, Dto.Month, 1).ToString("MMMM", LanguageLocalizer.Instance.Culture));
    public decimal Collected => Dto.Collected;
    public decimal Deductible => Dto.Deductible;
    public decimal Payable => Dto.Payable;
    /// <summary>
    /// The amount is shown without its sign; the label states whether it is a credit or a sum to
    /// pay.
    /// </summary>
    public string PayableText => Money.Exact(Math.Abs(Dto.Payable));
    public string PayableLabel => LanguageLocalizer.Instance[Dto.IsCredit ? "VatCredit" : "VatToPay"];
    public string PayableBgKey => Dto.IsCredit ? "LightGreenBrush" : "WhiteSmokeBrush";
    public string PayableFgKey => Dto.IsCredit ? "GreenBrush" : "BlueBrush";
    public bool IsLocked { get; } = isLocked;
    public string StatusLabel => LanguageLocalizer.Instance[IsLocked ? "VatMonthLocked" : "VatMonthOpen"];
    /// <summary>
    /// A month with neither collected nor deductible VAT counts as empty.
    /// </summary>
    public bool IsEmpty => Collected == 0 && Deductible == 0;
}

/// <summary>One rate of the G50: turnover excluding tax and the tax collected at that rate.</summary>
public sealed class G50LineRow(G50LineDto dto)
{
    public G50LineDto Dto { get; } = dto;
    public string RateText => Dto.Rate + " %";
    public string TurnoverText => Money.Exact(Dto.TurnoverExclTax);
    public string TaxText => Money.Exact(Dto.Tax);
}

/// <summary>
/// The VAT return of a year month by month, the G50 declaration of the chosen month (print,
/// export) and the lock of the accounting period up to the end of that month.
/// </summary>
public class VatDeclarationViewModel : LazyLoadedViewModelBase, IRoutableViewModel
{
    private readonly IVatAppService _vat;
    private readonly IG50DocumentService _g50Documents;
    private readonly IDocumentOutput _output;
    private readonly ICompanyService _company;

    public VatDeclarationViewModel(IVatAppService vat, IG50DocumentService g50Documents, IDocumentOutput output,
        ICompanyService company, IScreen? screen = null)
    {
        _vat = vat;
        _g50Documents = g50Documents;
        _output = output;
        _company = company;
        HostScreen = screen;
        var today = DateTime.Today;
        Year = today.Year;
        // The view opens on the current year and month.
        Month = today.Month;

        RefreshCommand = ReactiveCommand.CreateFromTask(InitializeAsync);
        PreviousYearCommand = ReactiveCommand.CreateFromTask(() => MoveToAsync(Year - 1, Month));
        NextYearCommand = ReactiveCommand.CreateFromTask(() => MoveToAsync(Year + 1, Month));
        // Stepping back from month 1 goes to month 12 of the previous year; stepping forward from
        // month 12 goes to month 1 of the next year.
        PreviousMonthCommand = ReactiveCommand.CreateFromTask(() => Month == 1 ? MoveToAsync(Year - 1, 12) : MoveToAsync(Year, Month - 1));
        NextMonthCommand = ReactiveCommand.CreateFromTask(() => Month == 12 ? MoveToAsync(Year + 1, 1) : MoveToAsync(Year, Month + 1));
        PrintG50Command = ReactiveCommand.CreateFromTask(PrintG50Async);
        ExportG50Command = ReactiveCommand.CreateFromTask(ExportG50Async);
        ExportCommand = ReactiveCommand.CreateFromTask(ExportAsync);
        // Asking to lock clears any earlier lock error before opening the confirmation.
        AskLockMonthCommand = ReactiveCommand.Create(() =>
        {
            LockError = string.Empty;
            IsLockConfirmOpen = true;
        });
        CancelLockCommand = ReactiveCommand.Create(() => { IsLockConfirmOpen = false; });
        ConfirmLockMonthCommand = ReactiveCommand.CreateFromTask(ConfirmLockAsync);
        RecordCommand = ReactiveCommand.CreateFromTask(RecordAsync);
        BeginLoading();
    }

    public IScreen? HostScreen { get; }
    /// <summary>
    /// Every read builds a new five-character segment from a fresh Guid.
    /// </summary>
    public string UrlPathSegment => Guid.NewGuid().ToString()[..5];

    [Reactive] public int Year { get; set; }
    [Reactive] public int Month { get; set; }
    [Reactive] public List<VatMonthRow> Months { get; set; } = [];
    [Reactive] public decimal YearCollected { get; set; }
    [Reactive] public decimal YearDeductible { get; set; }
    /// <summary>
    /// A negative yearly balance is shown as a credit.
    /// </summary>
    public decimal YearPayable => YearCollected - YearDeductible;
    public string YearPayableText => Money.Exact(Math.Abs(YearPayable));
    public string YearPayableLabel => LanguageLocalizer.Instance[YearPayable < 0 ? "VatCredit" : "VatToPay"];

    [Reactive] public G50DeclarationDto? G50 { get; set; }
    [Reactive] public List<G50LineRow> G50Lines { get; set; } = [];
    public bool HasG50Lines => G50Lines.Count > 0;
    public string G50PeriodText => CultureInfo.CurrentCulture.TextInfo.ToTitleCase(
        new DateTime(Year, Month, 1).ToString("MMMM yyyy", LanguageLocalizer.Instance.Culture));
    public string G50MissingText => G50 is { MissingIdentifiers.Count: > 0 }
        ? LanguageLocalizer.Instance["G50MissingIdentity"] + " " + string.Join(", ", G50.MissingIdentifiers)
        : string.Empty;
    public string G50PayableText => G50 is null ? string.Empty : Money.Exact(Math.Abs(G50.Payable));
    public string G50PayableLabel => LanguageLocalizer.Instance[G50 is { IsCredit: true } ? "VatCredit" : "VatToPay"];

    [Reactive] public DateTime? LockedUntil { get; set; }
    public bool HasLock => LockedUntil is not null;
    public string LockedUntilText => LockedUntil is { } date
        ? string.Format(LanguageLocalizer.Instance["LockedUntilFormat"], date.ToString("dd/MM/yyyy"))
        : string.Empty;
    /// <summary>
    /// The last day of the chosen month: the 1st of the next month minus one day. For month 2 of a
    /// leap year this gives the 29th.
    /// </summary>
    private DateTime MonthEnd => new DateTime(Year, Month, 1).AddMonths(1).AddDays(-1);
    /// <summary>
    /// The chosen month counts as locked when its last day falls on or before the lock date.
    /// </summary>
    public bool IsMonthLocked => LockedUntil is { } date && MonthEnd <= date.Date;
    [Reactive] public bool IsLockConfirmOpen { get; set; }
    public string LockQuestion => string.Format(LanguageLocalizer.Instance["LockMonthQuestionFormat"], G50PeriodText);
    [Reactive] public string LockError { get; set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> PreviousYearCommand { get; }
    public ReactiveCommand<Unit, Unit> NextYearCommand { get; }
    public ReactiveCommand<Unit, Unit> PreviousMonthCommand { get; }
    public ReactiveCommand<Unit, Unit> NextMonthCommand { get; }
    public ReactiveCommand<Unit, Unit> PrintG50Command { get; }
    public ReactiveCommand<Unit, Unit> ExportG50Command { get; }
    public ReactiveCommand<Unit, Unit> ExportCommand { get; }
    public ReactiveCommand<Unit, Unit> AskLockMonthCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelLockCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmLockMonthCommand { get; }
    public ReactiveCommand<Unit, Unit> RecordCommand { get; }

    /// <summary>Opens the VAT entry panel; a recorded entry reloads the return.</summary>
    private async Task RecordAsync()
    {
        // The editor's close result is non-null only after posting; in that case the return is
        // reloaded.
        var editor = (RecordVatEntryViewModel)ApplicationServiceProvider.CreateInstance(typeof(RecordVatEntryViewModel));
        if (await SlidingContentService.Instance.OpenSlidingContentAsync<RecordVatEntryViewModel>(editor,
                false, false, true, true) is null) return;
        await InitializeAsync();
    }

    protected override async Task OnLoadAsync()
    {
        // The lock date is read first, since each month row's locked state depends on it.
        LockedUntil = await _company.GetAccountingLockedUntilAsync();
        var year = await _vat.GetYearAsync(Year);
        // Rows are sorted by month, and each is locked when its last day is on or before the lock
        // date, as in IsMonthLocked.
        Months = year.OrderBy(month => month.Month)
            .Select(month => new VatMonthRow(month, LockedUntil is { } date
                && new DateTime(month.Year, month.Month, 1).AddMonths(1).AddDays(-1) <= date.Date))
            .ToList();
        YearCollected = year.Sum(month => month.Collected);
        YearDeductible = year.Sum(month => month.Deductible);
        // The G50 of the chosen month is loaded after the year's rows.
        await LoadG50Async();
        // These properties are computed, so their change notices are raised by hand.
        Raise(nameof(YearPayableText), nameof(YearPayableLabel), nameof(HasLock), nameof(LockedUntilText), nameof(IsMonthLocked));
    }

    private async Task LoadG50Async()
    {
        G50 = await _vat.GetG50Async(Year, Month);
        // Only the collected lines of the G50 become rows.
        G50Lines = G50.Collected.Select(line => new G50LineRow(line)).ToList();
        Raise(nameof(HasG50Lines), nameof(G50PeriodText), nameof(G50MissingText), nameof(G50PayableText),
            nameof(G50PayableLabel), nameof(IsMonthLocked), nameof(LockQuestion));
    }

    private Task MoveToAsync(int year, int month)
    {
        // A year change reloads the whole return through InitializeAsync; a month change within
        // the year refetches only the G50.
        var yearChanged = year != Year;
        Year = year;
        Month = month;
        return yearChanged ? InitializeAsync() : RunAsync(LoadG50Async);
    }

    private async Task PrintG50Async()
    {
        if (G50 is null) return;
        // The G50 document is built, then opened; any failure is logged and displayed.
        await RunAsync(async () => await _output.OpenAsync(await _g50Documents.BuildAsync(G50)));
    }

    /// <summary>
    /// Nothing is exported without a G50. The file name pads the month to two digits, so month 3
    /// gives "03".
    /// </summary>
    private Task ExportG50Async() => G50 is null
        ? Task.CompletedTask
        : RunAsync(() => CsvExporter.ExportAsync($"g50-{Year}-{Month:D2}", ["Taux", "ChiffreAffairesHT", "TVA"],
            G50.Collected.Select(line => new object[] { line.Rate, line.TurnoverExclTax, line.Tax })));

    /// <summary>
    /// Exports one row per loaded month, with the month number and its three amounts.
    /// </summary>
    private Task ExportAsync() =>
        RunAsync(() => CsvExporter.ExportAsync($"tva-{Year}", ["Mois", "TVACollectee", "TVADeductible", "TVAAPayer"],
            Months.Select(month => new object[] { month.Dto.Month, month.Collected, month.Deductible, month.Payable })));

    /// <summary>Locks the accounting period up to the last day of the chosen month.</summary>
    private async Task ConfirmLockAsync()
    {
        try
        {
            // The lock is set to the chosen month's end, then the whole view reloads to show it.
            await _company.SetAccountingLockedUntilAsync(MonthEnd);
            IsLockConfirmOpen = false;
            await InitializeAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Verrouillage de la période de TVA");
            // The failure stays in the confirmation as a localized message.
            LockError = LanguageLocalizer.Instance[ex.Message];
        }
    }

    /// <summary>
    /// Runs an action, logs any failure and displays it with its message used as a localization
    /// key.
    /// </summary>
    private async Task RunAsync(Func<Task> action)
    {
        try
        {
            await action();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Déclaration de TVA");
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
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
