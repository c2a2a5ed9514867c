/*
 * Builds the shell's alert rows: one row for each treasury account flagged below its threshold,
 * showing its formatted balance, then at most one summary row for overdue cheques still in hand.
 * The two service calls are awaited one after the other, and the list can come back empty.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Cashiers;
using CytaVex.Modularity;
using CytaVex.Treasury;
namespace CytaVex.Modules.Accounting.Services;

/// <summary>The treasury and cheque-portfolio alerts shown in the shell.</summary>
public class TreasuryAlertService(ITreasuryService treasury, IChequeService cheques) : IShellNotificationProvider
{
    public async Task<IReadOnlyList<ShellNotification>> GetNotificationsAsync()
    {
        var loc = LanguageLocalizer.Instance;
        var rows = new List<ShellNotification>();
        var balances = await treasury.GetBalancesAsync();
        foreach (var account in balances.Accounts.Where(a => a.IsBelowThreshold))
            rows.Add(new ShellNotification(account.Label, loc["TreasuryBelowThreshold"],
                Money.Format(account.Balance)));
        // A setting of zero or less becomes 1. The same value is used for the portfolio query and
        // for the days shown in the message, so the two always agree.
        var days = Math.Max(1, AppSettingsManager.Instance.Settings.ChequePortfolioReminderDays);
        var portfolio = await cheques.GetPortfolioAsync(days);
        // Adds no cheque row when nothing is overdue. Otherwise the singular or plural text is
        // chosen from the count.
        if (portfolio.OverdueCount > 0)
            rows.Add(new ShellNotification(Plural.Sentence(portfolio.OverdueCount,
                    "AlertChequesInHandOne", "AlertChequesInHandMany"),
                string.Format(loc["ChequesOverdueSinceFormat"], days),
                Money.Format(portfolio.OverdueAmount)));
        return rows;
    }
}
