/*
 * Pairs a widget view model with its minimum display height.
 */
namespace CytaVex.Apps.ViewModels.Home
{
    public sealed record DashboardWidget(
        object ViewModel,
        double MinHeight);
}
