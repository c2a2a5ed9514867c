/*
 * Checks the rental calculations: RentScheduleGenerator for monthly and quarterly rent calls and
 * for yearly indexation, ChargeSettlement for sharing charges between units, and OwnerLedgerEntry
 * for the owner's balance. Every check is a static call compared with a worked figure.
 */
using CytaVex.Rentals;

namespace CytaVex.Application.AreasA.Tests;

/// <summary>Rent schedules, indexation, charge shares and the owner's account.</summary>
public class RentalsTests
{
    [Fact]
    public void Monthly_schedule_prorates_the_first_and_last_months_and_clamps_the_due_day()
    {
        // 12 months from 15 January: January and the following January are partial.
        var rents = RentScheduleGenerator.Generate(new DateTime(2026, 1, 15), 12, 900m, 100m, 31);

        // 13 lines: the partial first January, 11 full months, and the partial January that ends
        // the lease.
        Assert.Equal(13, rents.Count);
        // 17 of 31 days of 1 000.
        Assert.Equal(548.39m, rents[0].Amount);
        Assert.True(rents[0].IsProrated);
        Assert.Equal(1_000m, rents[1].Amount);
        // The due day 31 is clamped to the last day of February.
        Assert.Equal(new DateTime(2026, 2, 28), rents[1].DueDate);
        // 14 of 31 days, up to the 14th.
        Assert.Equal(451.61m, rents[12].Amount);
    }

    [Fact]
    public void Quarterly_schedule_bills_each_term_on_its_first_month()
    {
        // Seven months of 500, billed quarterly and due on the 5th. Two full quarters come to 1
        // 500 each, and the seventh month is billed alone as 500 on 5 July.
        var rents = RentScheduleGenerator.Generate(new DateTime(2026, 1, 1), 7, 500m, 0m, 5, periodicity: RentPeriodicity.Quarterly);

        Assert.Equal([1_500m, 1_500m, 500m], rents.Select(r => r.Amount));
        Assert.Equal([new DateTime(2026, 1, 5), new DateTime(2026, 4, 5), new DateTime(2026, 7, 5)], rents.Select(r => r.DueDate));
        // The last term covers only one month of its quarter, so it is flagged as prorated.
        Assert.True(rents[2].IsProrated);
    }

    [Fact]
    public void Schedule_refuses_a_lease_of_no_months()
    {
        Assert.Throws<ArgumentException>(() => RentScheduleGenerator.Generate(DateTime.Today, 0, 500m, 0m, 1));
    }

    [Fact]
    public void Indexation_compounds_year_by_year_on_rounded_rents()
    {
        // The rent compounds: 1 000 × 1.02 = 1 020, then 1 020 × 1.02 = 1 040.40. A 0 % rate
        // leaves the rent unchanged for any number of years.
        Assert.Equal(1_040.40m, RentScheduleGenerator.IndexedRent(1_000m, 2m, 2));
        Assert.Equal(1_000m, RentScheduleGenerator.IndexedRent(1_000m, 0m, 3));
    }

    [Fact]
    public void Charges_are_shared_by_area_or_equally_when_an_area_is_missing()
    {
        // ShareOf returns a percent: 30 of a total area of 100 is 30. When any area is null, each
        // of the three units gets an equal third, 33.3333.
        Assert.Equal(30m, ChargeSettlement.ShareOf(30, [30, 70]));
        Assert.Equal(33.3333m, ChargeSettlement.ShareOf(30, [30, null, 70]));
        // Half of a 1 000 bill paid: half of its 200 of charges.
        Assert.Equal(100m, ChargeSettlement.CollectedChargePart(1_000m, 500m, 800m, 200m));
    }

    [Fact]
    public void Owner_account_credits_collections_and_debits_fees_and_payouts()
    {
        var entries = new[]
        {
            new OwnerLedgerEntry { Kind = OwnerLedgerKind.RentCollected, Amount = 1_000m },
            new OwnerLedgerEntry { Kind = OwnerLedgerKind.FeeRetained, Amount = OwnerLedgerEntry.FeeOn(1_000m, 8m) },
            new OwnerLedgerEntry { Kind = OwnerLedgerKind.Payout, Amount = 500m },
        };

        // The balance is 1 000 collected, minus an 80 fee (8 % of 1 000), minus a 500 payout: 420.
        Assert.Equal(420m, OwnerLedgerEntry.Balance(entries));
    }
}
