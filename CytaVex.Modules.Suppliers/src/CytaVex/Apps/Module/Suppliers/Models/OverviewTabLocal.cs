/*
 * Holds one row of the supplier overview grid as six reactive string properties, so any change
 * raises property-change notifications to bound views.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace cytaVex.apps.Module.Suppliers.Models
{
    public class OverviewTabLocal : ReactiveObject
    {
        [Reactive]
        public string Project { get; set; }
        [Reactive]
        public string Block { get; set; }
        [Reactive]
        public string Floor { get; set; }
        [Reactive]
        public string TotalPayment { get; set; }
        [Reactive]
        public string PaymentDate { get; set; }
        [Reactive]
        public string Description { get; set; }

    }
}
