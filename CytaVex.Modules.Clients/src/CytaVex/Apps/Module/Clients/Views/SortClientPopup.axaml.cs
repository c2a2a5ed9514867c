/*
 * Popup view that loads its markup and acts as a ReactiveUI routing screen.
 */
namespace cytaVex.apps.Module.Clients.Views;

public partial class SortClientPopup : Avalonia.Controls.Primitives.Popup, ReactiveUI.IScreen
{
    public SortClientPopup()
    {
        InitializeComponent(true);
    }

    /// <summary>
    /// Each read constructs a new RoutingState.
    /// </summary>
    public ReactiveUI.RoutingState Router => new ReactiveUI.RoutingState(default);
}
