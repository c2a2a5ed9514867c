/*
 * Avalonia popup whose content is built from its AXAML markup and which serves as a ReactiveUI
 * screen by exposing a router.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Markup.Xaml;
using Avalonia;

namespace cytaVex.Modules.Cashier.Views
{
    /// <summary>
    /// Sort Popup
    /// </summary>
    public partial class SortCashierPopup : Popup, ReactiveUI.IScreen
    {
        public SortCashierPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each read builds a new RoutingState, so navigation pushed through one read is not seen
        /// by the next.
        /// </summary>
        public ReactiveUI.RoutingState Router => new ReactiveUI.RoutingState(null);
    }
}
