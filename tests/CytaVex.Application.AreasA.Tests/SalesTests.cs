/*
 * Checks the seller-side rules of sales: choosing a commission rate and turning it into an amount,
 * deciding which user counts as the seller of a deal, and flagging a quote near its deadline. All
 * are static helpers fed with literal data.
 */
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Sales;

namespace CytaVex.Application.AreasA.Tests;

/// <summary>Commissions of the sellers and quote deadlines.</summary>
public class SalesTests
{
    [Fact]
    public void Commission_uses_the_sellers_rate_for_the_kind_then_the_default_and_a_fixed_amount_wins()
    {
        // Seller 7 has a general 2 % rate and a 3 % rate for parking. Seller 8 has a 1 % rate that
        // carries a fixed amount.
        var rates = new[]
        {
            new CommissionRate { SellerUserId = 7, Percent = 2m },
            new CommissionRate { SellerUserId = 7, Percent = 3m, PropertyKind = PropertyKind.Parking },
            new CommissionRate { SellerUserId = 8, Percent = 1m, FixedAmount = 50_000m },
        };

        Assert.Equal(3m, CommissionAppService.RateFor(rates, 7, PropertyKind.Parking).Percent);
        Assert.Equal(2m, CommissionAppService.RateFor(rates, 7, PropertyKind.Apartment).Percent);
        // A seller with no rate gets null, not someone else's rate.
        Assert.Null(CommissionAppService.RateFor(rates, 9, PropertyKind.Apartment));
        // 2 % of 10 000 000 is 200 000. When a fixed amount of 50 000 is set, it replaces the
        // percent.
        Assert.Equal(200_000m, CommissionAppService.AmountOf(10_000_000m, 2m, null));
        Assert.Equal(50_000m, CommissionAppService.AmountOf(10_000_000m, 1m, 50_000m));
    }

    [Fact]
    public void Seller_is_the_signer_of_the_quote_else_who_recorded_the_newest_reservation()
    {
        var buyer = Guid.NewGuid();
        var timeline = new[]
        {
            new PartyInteractionDto { Subject = CommissionSellerResolution.ReservationEvent, OccurredAt = new DateTime(2026, 1, 1), PerformedByUserId = 4 },
            new PartyInteractionDto { Subject = CommissionSellerResolution.ReservationEvent, OccurredAt = new DateTime(2026, 2, 1), PerformedByUserId = 5 },
        };
        var signed = new QuoteDto { ClientId = buyer, Status = QuoteStatus.Accepted, SellerUserId = 3, CreationTime = DateTime.Today };

        // With no quotes, the newest reservation wins: user 5 on 1 February beats user 4 on 1
        // January.
        Assert.Equal(5, CommissionSellerResolution.Resolve([], timeline, buyer));
        // An accepted quote for the same client names seller 3, which takes priority over the
        // timeline.
        Assert.Equal(3, CommissionSellerResolution.Resolve([signed], timeline, buyer));
    }

    [Fact]
    public void Quote_is_flagged_in_its_last_three_days_only()
    {
        var today = new DateTime(2026, 3, 10);
        // A deadline 3 days ahead is flagged, but one 4 days ahead or already past is not.
        // DaysLeft stops at 0 for a past deadline.
        Assert.True(QuoteExpiry.IsExpiringOn(today.AddDays(3), today));
        Assert.False(QuoteExpiry.IsExpiringOn(today.AddDays(4), today));
        Assert.False(QuoteExpiry.IsExpiringOn(today.AddDays(-1), today));
        Assert.Equal(0, QuoteExpiry.DaysLeft(today.AddDays(-2), today));
    }
}
