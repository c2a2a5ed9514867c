/*
 * Drives LoanAmortization.Compute with an amount, an annual rate in percent, a count of monthly
 * instalments, a count of deferral months with its kind, and a start date, optionally adding dated
 * early repayments and their effect. OutstandingAt then reads a schedule already built. The
 * assertions fix what callers rely on: instalments fall monthly from one month after the start,
 * interest plus principal equals each total, and the closing balance ends at zero.
 */
using CytaVex.Treasury;

namespace CytaVex.Application.AreasB.Tests;

/// <summary>Loan schedules (Treasury): annuity, deferral and early repayment.</summary>
public class LoanScheduleTests
{
    /// <summary>
    /// Instalments fall on the 15th of each month from February 2025, so Start itself precedes
    /// every instalment.
    /// </summary>
    private static readonly DateTime Start = new(2025, 1, 15);

    [Fact]
    public void Annuity_schedule_repays_the_principal_exactly()
    {
        // 6 % a year is 0.5 % a month, so the first interest is 120,000 × 0.005 = 600. The
        // standard annuity over 240 months gives a constant 859.72, of which 259.72 repays
        // principal in month one.
        var schedule = LoanAmortization.Compute(120_000m, 6m, 240, 0, LoanDeferralKind.InterestOnly, Start);

        Assert.Equal(240, schedule.Count);
        Assert.Equal(859.72m, schedule[0].Total);
        Assert.Equal(600m, schedule[0].Interest);
        Assert.Equal(new DateTime(2025, 2, 15), schedule[0].Date);
        Assert.Equal(120_000m, schedule.Sum(i => i.Principal));
        Assert.Equal(0m, schedule[^1].ClosingBalance);
        Assert.All(schedule, i => Assert.Equal(i.Interest + i.Principal, i.Total));
    }

    [Fact]
    public void Partial_deferral_pays_interest_and_total_deferral_capitalises_it()
    {
        // At 12 % a year the monthly interest on 12,000 is 120. Under Partial deferral the first
        // three instalments pay exactly that and leave the balance untouched.
        var partial = LoanAmortization.Compute(12_000m, 12m, 12, 3, LoanDeferralKind.Partial, Start);
        Assert.All(partial.Take(3), i =>
        {
            Assert.True(i.IsDeferral);
            Assert.Equal(120m, i.Total);
            Assert.Equal(12_000m, i.ClosingBalance);
        });

        // Under Total deferral nothing is paid and the 120 of interest is added to the balance,
        // giving 12,120 after month one. Amortisation therefore starts in month four from above
        // 12,000 and still ends at zero.
        var total = LoanAmortization.Compute(12_000m, 12m, 12, 3, LoanDeferralKind.Total, Start);
        Assert.Equal(0m, total[0].Total);
        Assert.Equal(12_120m, total[0].ClosingBalance);
        Assert.True(total[3].OpeningBalance > 12_000m);
        Assert.Equal(0m, total[^1].ClosingBalance);
    }

    [Fact]
    public void Early_repayment_lowers_the_instalment_or_ends_the_loan_sooner()
    {
        // Instalment 3 is due on 15 May, before the 1 June repayment, and instalment 5 is due on
        // 15 July, after it.
        var repayment = new[] { (new DateTime(2025, 6, 1), 5_000m) };
        var plain = LoanAmortization.Compute(12_000m, 12m, 12, 0, LoanDeferralKind.InterestOnly, Start);
        var lower = LoanAmortization.Compute(12_000m, 12m, 12, 0, LoanDeferralKind.InterestOnly, Start,
            repayment, LoanEarlyRepaymentEffect.ReduceInstalment);
        var shorter = LoanAmortization.Compute(12_000m, 12m, 12, 0, LoanDeferralKind.InterestOnly, Start,
            repayment, LoanEarlyRepaymentEffect.ReduceTerm);

        // Before the repayment nothing changes.
        Assert.Equal(plain[3].Total, lower[3].Total);
        // Reducing the instalment keeps the term and lowers what is paid each month.
        Assert.Equal(12, lower.Count);
        Assert.True(lower[5].Total < plain[5].Total);
        Assert.Equal(0m, lower[^1].ClosingBalance);
        // Reducing the term keeps the instalment and stops the schedule once the debt is gone.
        Assert.Equal(plain[5].Total, shorter[5].Total);
        Assert.True(shorter.Count < 12);
        Assert.Equal(0m, shorter[^1].ClosingBalance);
        // The 5,000 repaid early belongs to no instalment, so the instalments' principal adds up
        // to the remaining 7,000.
        Assert.Equal(7_000m, shorter.Sum(i => i.Principal));
    }

    [Fact]
    public void Outstanding_is_the_principal_before_the_first_instalment_then_the_closing_balance()
    {
        var schedule = LoanAmortization.Compute(12_000m, 12m, 12, 0, LoanDeferralKind.InterestOnly, Start);

        // On the start date no instalment has fallen due, so the outstanding amount is the
        // principal passed in. On 20 March the instalments of 15 February and 15 March have
        // passed, so the result is the second one's closing balance.
        Assert.Equal(12_000m, LoanAmortization.OutstandingAt(schedule, 12_000m, Start));
        Assert.Equal(schedule[1].ClosingBalance, LoanAmortization.OutstandingAt(schedule, 12_000m, new DateTime(2025, 3, 20)));
    }
}
