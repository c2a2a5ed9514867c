using CytaVex.Apps.MVVM.Models;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Home.Models;

public class HomeStats : ReactiveObject

{
    [Reactive] public double ActiveDealsAmount { get; set; }

    [Reactive] public double TotalProjectsAmount { get; set; }

    [Reactive] public decimal NetRevenueAmount { get; set; }

    [Reactive] public double TotalClientsAmount { get; set; }

    [Reactive] public bool IsActiveDealsIncreasing { get; set; }

    [Reactive] public bool IsTotalProjectsIncreasing { get; set; }

    [Reactive] public bool IsNetRevenueIncreasing { get; set; }

    [Reactive] public bool IsTotalClientsIncreasing { get; set; }

    // Separate Has* flags drive the trend pill, so a real trend=false stays
    // distinguished from "no trend data".
    [Reactive] public bool HasActiveDealsTrend { get; set; }

    [Reactive] public bool HasTotalProjectsTrend { get; set; }

    [Reactive] public bool HasNetRevenueTrend { get; set; }

    [Reactive] public bool HasTotalClientsTrend { get; set; }

    [Reactive] public ActivityData ActivityStats { get; set; }

    [Reactive] public ApartmentsData ApartmentsStats { get; set; }

    [Reactive] public double RateOfActiveDeals { get; set; }

    [Reactive] public double RateOfTotalProjects { get; set; }

    [Reactive] public double RateOfNetRevenue { get; set; }

    [Reactive] public double RateOfTotalClients { get; set; }
}

// Pure month-over-month math kept out of the ViewModel for testability.
public static class TrendMath
{
    // ((now - startOfMonth) / |startOfMonth|) × 100, sign of the raw fraction.
    // Zero anchor → null (no trend, not ∞).
    public static (double Percent, bool Increasing)? MonthOverMonth(decimal startOfMonth, decimal now)
    {
        if (startOfMonth == 0)
        {
            return null;
        }

        // Dividing by the absolute anchor keeps the sign meaningful when it is negative. Example:
        // start 200, now 150 gives -25. Start -100, now -50 gives +50.
        double fraction = (double)((now - startOfMonth) / Math.Abs(startOfMonth)) * 100.0;

        // Returns the magnitude rounded to one decimal. No change counts as increasing, so start
        // 200, now 200 gives (0, true).
        return (Math.Round(Math.Abs(fraction), 1), fraction >= 0);
    }
}
