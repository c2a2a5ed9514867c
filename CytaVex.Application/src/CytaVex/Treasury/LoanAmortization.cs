/*
 * Builds a month-by-month loan repayment schedule with an optional deferral period and optional
 * early repayments. Compute walks the months in order. Before working out each month's interest,
 * it subtracts any early repayments dated since the previous instalment. Amortizing months pay a
 * fixed annuity from Annuity, which is recalculated when repayments reduce the instalment.
 * OutstandingAt reads a balance back out of a schedule that Compute produced.
 */
namespace CytaVex.Treasury;

public static class LoanAmortization
{
    public static List<LoanInstalment> Compute(decimal principal, decimal annualRatePercent, int durationMonths,
        int deferralMonths, LoanDeferralKind deferralKind, DateTime startDate,
        IReadOnlyList<(DateTime Date, decimal Amount)>? earlyRepayments = null, LoanEarlyRepaymentEffect effect = LoanEarlyRepaymentEffect.ReduceInstalment)
    {
        var result = new List<LoanInstalment>();
        // A principal or duration of zero or less yields an empty schedule, not an error.
        if (principal <= 0 || durationMonths <= 0) return result;
        // The clamp leaves at least one amortizing month, so the last month can clear the balance;
        // for example, 12 months with a deferral of 20 becomes 11 deferred months.
        deferralMonths = Math.Clamp(deferralMonths, 0, durationMonths - 1);
        var monthlyRate = annualRatePercent / 100m / 12m;
        var balance = Math.Round(principal, 2);
        // A null repayment list means there are none; the list is sorted so repayments are applied
        // in date order.
        var repayments = (earlyRepayments ?? Array.Empty<(DateTime, decimal)>()).OrderBy(r => r.Date).ToList();
        var previousDate = startDate.Date;
        decimal? annuity = null;

        for (var month = 1; month <= durationMonths; month++)
        {
            var date = startDate.Date.AddMonths(month);
            // The window (previousDate, date] counts each repayment once. A repayment dated on or
            // before startDate, or after the last instalment date, is never applied.
            foreach (var repayment in repayments.Where(r => r.Date.Date > previousDate && r.Date.Date <= date))
            {
                balance = Math.Max(0, balance - Math.Round(repayment.Amount, 2));
                // Clearing the annuity makes the next amortizing month recompute it over the
                // reduced balance and the remaining months; otherwise the old instalment is kept.
                if (effect == LoanEarlyRepaymentEffect.ReduceInstalment) annuity = null;
            }
            if (balance <= 0)
            {
                // Under EndLoan the schedule stops at the paid-off month; any other effect keeps
                // emitting zero rows up to the full duration.
                if (effect == LoanEarlyRepaymentEffect.EndLoan) break;
                result.Add(new LoanInstalment(month, date, 0, 0, 0, 0, 0, month <= deferralMonths));
                previousDate = date;
                continue;
            }
            var opening = balance;
            var interest = Math.Round(balance * monthlyRate, 2);

            decimal principalPart, total;
            if (month <= deferralMonths)
            {
                if (deferralKind == LoanDeferralKind.Partial)
                {
                    principalPart = 0;
                    total = interest;
                }
                else
                {
                    principalPart = 0;
                    total = 0;
                    balance += interest;                // capitalized: nothing is paid, the interest adds to the balance
                }
            }
            else
            {
                var remainingMonths = durationMonths - month + 1;
                // The annuity is computed on the first amortizing month and then reused. After a
                // capitalized deferral, the balance it is based on includes the added interest.
                annuity ??= Annuity(balance, monthlyRate, remainingMonths);
                // The final month takes the whole remaining balance to absorb rounding drift; Min
                // stops any month from paying more than is owed.
                principalPart = month == durationMonths ? balance : Math.Min(balance, Math.Round(annuity.Value - interest, 2));
                total = principalPart + interest;
                balance -= principalPart;
            }
            result.Add(new LoanInstalment(month, date, opening, interest, principalPart, total, Math.Round(balance, 2), month <= deferralMonths));
            previousDate = date;
        }
        return result;
    }

    /// <summary>
    /// Uses the formula payment = balance × r / (1 − (1+r)^−n); for example, 1000 at a monthly rate
    /// of 0.01 over 12 months gives 88.85.
    /// </summary>
    public static decimal Annuity(decimal balance, decimal monthlyRate, int months)
    {
        // With no months left, the whole balance is due at once.
        if (months <= 0) return balance;
        // At a zero rate the balance is split evenly; for example, 1200 over 12 months gives 100.
        if (monthlyRate == 0) return Math.Round(balance / months, 2);
        // Math.Pow only works on double, so the factor loses decimal precision before the final
        // rounding.
        var factor = (double)monthlyRate;
        var denominator = factor / (1 - Math.Pow(1 + factor, -months));
        return Math.Round(balance * (decimal)denominator, 2);
    }

    public static decimal OutstandingAt(IReadOnlyList<LoanInstalment> schedule, decimal principal, DateTime asOf)
    {
        // The balance is taken from the last instalment dated on or before asOf; before the first
        // instalment the original principal is still owed.
        var earlier = schedule.Where(i => i.Date <= asOf.Date).ToList();
        return earlier.Count == 0 ? principal : earlier[^1].ClosingBalance;
    }
}
