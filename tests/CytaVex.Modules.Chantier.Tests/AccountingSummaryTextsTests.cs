using Avalonia.Headless.XUnit;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.Tests;
using CytaVex.Modules.Accounting.ViewModels;
using CytaVex.Treasury;
using System.Reactive.Linq;

using static CytaVex.Modules.Chantier.Tests.ChantierJobTests;

namespace CytaVex.Modules.Chantier.Tests;

/// <summary>
/// The accounting pages' summaries read as sentences with the figures they are about: the counts
/// of a run, the year to close, the day cash goes negative, the year's depreciation charge.
/// </summary>
public class AccountingSummaryTextsTests
{
    private static T Service<T>() where T : class => ApplicationServiceProvider.CreatePerCallService<T>();

    private static LanguageLocalizer Loc => LanguageLocalizer.Instance;

    // The fixed-assets page sums this year's charge of the assets in service, as their schedules give it
    [AvaloniaFact]
    public async Task The_fixed_assets_summary_gives_this_years_depreciation_charge()
    {
        var master = await SignedIn.MasterAsync();
        var assets = Service<IDepreciationService>();
        await assets.SaveAsync(new FixedAssetDto
        {
            Label = "Centrale à béton", Cost = 81_000m, DurationYears = 6, AcquisitionDate = new DateTime(DateTime.Today.Year - 1, 1, 1)
        });

        var page = Create<FixedAssetsViewModel>(master);
        await Until(() => page.IsLoaded && !string.IsNullOrEmpty(page.SummaryText));

        var inService = (await assets.GetAllAsync()).Where(a => !a.IsDisposed).ToList();
        var charge = 0m;
        foreach (var asset in inService)
            charge += (await assets.GetScheduleAsync(asset.Id)).Where(r => r.Year == DateTime.Today.Year).Sum(r => r.Dotation);
        Assert.Equal(string.Format(Loc["FixedAssetsSummaryFormat"], inService.Count, Money.Format(charge)), page.SummaryText);
    }

    // The close page asks about the year it names, and a second depreciation run counts the entries already posted
    [AvaloniaFact]
    public async Task The_year_close_question_names_its_year_and_a_second_run_counts_what_is_already_posted()
    {
        var master = await SignedIn.MasterAsync();
        await Service<IDepreciationService>().SaveAsync(new FixedAssetDto
        {
            Label = "Grue à tour", Cost = 24_000m, DurationYears = 4, AcquisitionDate = new DateTime(DateTime.Today.Year - 1, 3, 1)
        });
        var page = Create<FiscalYearCloseViewModel>(master);
        await Until(() => page.Years.Count > 0);

        var row = page.Years.First(y => !y.IsClosed);
        await page.CloseYearCommand.Execute(row);
        Assert.Equal(string.Format(Loc["ConfirmCloseYear"], row.Year), page.ConfirmQuestion);
        await page.CancelCloseCommand.Execute();

        await page.GenerateDepreciationCommand.Execute();
        await page.GenerateDepreciationCommand.Execute();
        var again = await Service<IDepreciationService>().GenerateYearAsync(page.DepreciationYear);
        Assert.EndsWith(", " + Plural.Format(again.AlreadyDone, "DepreciationAlreadyDoneOne", "DepreciationAlreadyDoneMany"), page.DepreciationSummary);
    }

    // The journal's recurring run reads as counted phrases: generated now, already generated this month
    [AvaloniaFact]
    public async Task A_second_recurring_run_reads_as_counts_of_entries()
    {
        var master = await SignedIn.MasterAsync();
        var chart = await Service<IAccountAppService>().GetChartAsync();
        await Service<IRecurringEntryService>().SaveAsync(new RecurringEntryDto
        {
            Label = "Gardiennage", Amount = 30_000m, DayOfMonth = 1,
            DebitAccountId = chart.Single(a => a.Code == "61").Id, CreditAccountId = chart.Single(a => a.Code == "512").Id
        });
        var journal = Create<JournalViewModel>(master);
        await Until(() => journal.IsLoaded);

        await journal.GenerateRecurringCommand.Execute();
        await journal.GenerateRecurringCommand.Execute();
        var run = await Service<IRecurringEntryService>().GenerateAsync(DateTime.Today.Year, DateTime.Today.Month);
        Assert.Equal(Plural.Sentence(0, "RecurringGeneratedOne", "RecurringGeneratedMany") + ", " +
                     Plural.Format(run.AlreadyDone, "RecurringAlreadyDoneOne", "RecurringAlreadyDoneMany"), journal.RecurringSummary);
    }

    // The forecast names the day by which cash goes negative: the close of the first negative period
    [AvaloniaFact]
    public async Task The_forecast_warning_names_the_day_cash_is_negative_by()
    {
        var master = await SignedIn.MasterAsync();
        var loans = Service<ILoanService>();
        var loan = await loans.SaveAsync(new LoanDto
        {
            Label = "Crédit relais géant", BankName = "BEA", Principal = 50_000_000_000m, AnnualRatePercent = 6m,
            DurationMonths = 12, StartDate = DateTime.Today.AddDays(-20), Status = LoanStatus.Active
        });
        try
        {
            var forecast = Create<CashFlowForecastViewModel>(master);
            await Until(() => forecast.IsLoaded && forecast.HasWarning);
            var first = forecast.Buckets.First(b => b.IsNegative);
            Assert.Equal(string.Format(Loc["CashFlowNegativeFormat"], first.Dto.End.ToString("dd/MM/yyyy", Loc.Culture)), forecast.WarningText);
        }
        finally
        {
            await loans.DeleteAsync(loan.Id);
        }
    }
}
