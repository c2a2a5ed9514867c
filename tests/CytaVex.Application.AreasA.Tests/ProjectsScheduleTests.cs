/*
 * Checks the pure calculations behind a programme's units: instalment schedules from
 * ScheduleGenerator, the guard on unit status changes, the stacking plan grid and unit pricing.
 * Each test calls a static helper with literal inputs and compares the result with hand-worked
 * figures, so no database or service takes part.
 */
using CytaVex.Domain;
using CytaVex.Projects;

namespace CytaVex.Application.AreasA.Tests;

/// <summary>Payment schedules and sale rules of the units of a programme.</summary>
public class ProjectsScheduleTests
{
    [Fact]
    public void Schedule_with_down_payment_then_equal_months_adds_up_to_the_amount()
    {
        var start = new DateTime(2026, 1, 31);
        // A 30 % down payment on 100 000 is 30 000, dated on the start date. The other 70 000 is
        // spread over 3 monthly instalments.
        var plan = ScheduleGenerator.Generate(100_000m, 30m, 3, start);

        Assert.Equal(4, plan.Count);
        Assert.Equal(new GeneratedInstalment(start, 30_000m, 30d), plan[0]);
        // 70 000 over 3 months: 23 333.33 twice, the last takes the cent left over.
        Assert.Equal([23_333.33m, 23_333.33m, 23_333.34m], plan.Skip(1).Select(i => i.Amount));
        // The start is the 31st, so each month is clamped to its last day. March still falls on
        // the 31st, so every date is counted from the start and not from the clamped date before
        // it.
        Assert.Equal([new DateTime(2026, 2, 28), new DateTime(2026, 3, 31), new DateTime(2026, 4, 30)],
            plan.Skip(1).Select(i => i.Date));
        // Holds the total to the exact amount, so the cent from rounding is never lost or doubled.
        Assert.Equal(100_000m, plan.Sum(i => i.Amount));
    }

    [Fact]
    public void Schedule_without_down_payment_starts_on_the_start_date()
    {
        // With 0 % down there is no down-payment line. The 1 000 becomes two instalments of 500
        // (50 % each), and the first is dated on the start itself.
        var plan = ScheduleGenerator.Generate(1_000m, 0m, 2, new DateTime(2026, 5, 10));

        Assert.Equal([new DateTime(2026, 5, 10), new DateTime(2026, 6, 10)], plan.Select(i => i.Date));
        Assert.All(plan, i => Assert.Equal(50d, i.Percentage));
    }

    [Fact]
    public void Schedule_refuses_a_plan_without_months_to_pay_the_rest()
    {
        // A remaining balance with zero months is refused with ArgumentException, and so is a zero
        // amount.
        Assert.Throws<ArgumentException>(() => ScheduleGenerator.Generate(1_000m, 20m, 0, DateTime.Today));
        Assert.Throws<ArgumentException>(() => ScheduleGenerator.Generate(0m, 20m, 3, DateTime.Today));
    }

    [Fact]
    public void A_free_unit_cannot_be_sold_without_a_buyer_nor_taken_from_its_holder()
    {
        var holder = Guid.NewGuid();
        // The arguments are: current status, current holder, target status, new buyer. A free unit
        // cannot go to Sold with no buyer. A reserved unit cannot be sold to someone other than
        // its holder.
        Assert.Throws<AppException>(() => UnitStatusTransition.EnsureCanTake(Status.Available, null, Status.Sold, null));
        Assert.Throws<AppException>(() => UnitStatusTransition.EnsureCanTake(Status.Reserved, holder, Status.Sold, Guid.NewGuid()));
        // The holder of the reservation may buy; freeing needs nobody.
        UnitStatusTransition.EnsureCanTake(Status.Reserved, holder, Status.Sold, holder);
        UnitStatusTransition.EnsureCanTake(Status.Sold, holder, Status.Available, null);
    }

    [Fact]
    public void A_reserved_unit_without_a_holder_cannot_be_sold_without_a_buyer_but_can_be_saved_as_it_is()
    {
        Assert.Throws<AppException>(() => UnitStatusTransition.EnsureCanTake(Status.Reserved, null, Status.Sold, null));
        UnitStatusTransition.EnsureCanTake(Status.Reserved, null, Status.Reserved, null);
    }

    [Fact]
    public void Stacking_plan_counts_by_bloc_and_lists_the_top_floor_first()
    {
        // Floors are strings, and blocs A and B each have a unit on floor 1.
        var units = new List<StackingPlan.Unit>
        {
            new(Guid.NewGuid(), "A", "1", "A11", Status.Sold, "Client", 70),
            new(Guid.NewGuid(), "A", "2", "A21", Status.Available, "", 80),
            new(Guid.NewGuid(), "B", "1", "B11", Status.Reserved, "Other", 60),
            new(Guid.NewGuid(), "B", "10", "B101", Status.Available, "", 90),
        };

        var plan = StackingPlan.Build(Guid.NewGuid(), "Résidence", units);

        // The Reserved unit counts as Booked, so the totals are 4 units: 2 available, 1 booked and
        // 1 sold.
        Assert.Equal((4, 2, 1, 1), (plan.Total, plan.Available, plan.Booked, plan.Sold));
        // "10" comes before "2", so floors are ordered by number. Ordering the strings would put
        // "2" first.
        Assert.Equal(["10", "2", "1"], plan.Rows.Select(r => r.Floor));
        var blocB = plan.Blocs.Single(b => b.Name == "B");
        Assert.Equal((1, 1, 0), (blocB.Available, blocB.Booked, blocB.Sold));
        // Rows[2] is floor "1". Its bloc A cell holds only A11, because B11 sits in the B cell of
        // the same row.
        Assert.Equal(["A11"], plan.Rows[2].Cells.Single(c => c.Bloc == "A").Units.Select(u => u.Name));
    }

    [Fact]
    public void Unit_discount_is_the_margin_under_the_reference_price()
    {
        // The discount is a percent of the reference: (200 000 − 180 000) / 200 000 = 10.
        // ReferenceByArea multiplies 2 000 by 75 to give 150 000. With no reference price the
        // discount is null.
        Assert.Equal(10d, UnitPricing.Discount(200_000m, 180_000m));
        Assert.Equal(150_000m, UnitPricing.ReferenceByArea(2_000m, 75));
        Assert.Null(UnitPricing.Discount(null, 180_000m));
    }
}
