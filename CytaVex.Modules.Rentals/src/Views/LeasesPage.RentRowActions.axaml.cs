/*
 * Builds a lease row's action control in code and assigns property values that may be bindings.
 * BuildLeaseRowActions fills a StackPanel with three actions from CreateRowAction and wraps it in
 * a RowActions control, while ApplyValue picks Bind or SetValue by the value's kind.
 */
namespace CytaVex.Modules.Rentals.Views
{
    using System;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Data;
    using Avalonia.Layout;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.ReactiveUI;
    using global::CytaVex.Apps.MVVM.Controls;
    using global::CytaVex.Apps.MVVM.Extensions;
    using global::CytaVex.Modules.Rentals.ViewModels;

    public partial class LeasesPage : ReactiveUserControl<LeasesViewModel>
    {
        private static object BuildLeaseRowActions(IServiceProvider provider)
        {
            var rowActions = new RowActions();
            rowActions.Classes.Add("IsClickAbleElement");
            rowActions.HorizontalAlignment = HorizontalAlignment.Center;

            var actionsPanel = new StackPanel();
            rowActions.Actions = actionsPanel;

            // The settle and receipt actions pass opposite conditions on IsSettled, while the
            // third uses HasCashier and reuses the cashier icon.
            actionsPanel.Children.Add(CreateRowAction(provider, "CashierIcon", "!IsSettled", "BeginSettleCommand", "SettleRent"));
            actionsPanel.Children.Add(CreateRowAction(provider, "ReceiptIcon", "IsSettled", "PrintReceiptCommand", "RentReceipt"));
            actionsPanel.Children.Add(CreateRowAction(provider, "CashierIcon", "HasCashier", "OpenCashierCommand", "RentCashierPiece"));

            return rowActions;
        }

        private static void ApplyValue(AvaloniaObject target, AvaloniaProperty property, object? value)
        {
            // Cases are tested in order, so a value that is both an IBinding and an observable is
            // bound as an IBinding, and null or plain values go to SetValue.
            switch (value)
            {
                case IBinding binding:
                    target.Bind(property, binding);
                    break;
                case IObservable<object?> observable:
                    target.Bind(property, observable);
                    break;
                default:
                    target.SetValue(property, value);
                    break;
            }
        }
    }
}
