/*
 * Popup built from its markup that also acts as a ReactiveUI routing screen.
 */
using Avalonia.Controls.Primitives;
using ReactiveUI;

namespace cytaVex.apps.Module.Suppliers.Views
{
    public partial class SortSupplierPopup : Popup, IScreen {
        /// <summary>
        /// Each read creates a new RoutingState, so no navigation stack persists between reads.
        /// </summary>
        public RoutingState Router => new RoutingState();

        public SortSupplierPopup() {
            this.InitializeComponent();
        }
    }
}
