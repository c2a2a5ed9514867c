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

            // The first two actions have opposite visibility conditions, so exactly one of settle
            // or receipt shows per row; the cashier action depends only on HasCashier.
            actionsPanel.Children.Add(CreateRowAction(provider, "CashierIcon", "!IsSettled", "BeginSettleCommand", "SettleRent"));
            actionsPanel.Children.Add(CreateRowAction(provider, "ReceiptIcon", "IsSettled", "PrintReceiptCommand", "RentReceipt"));
            actionsPanel.Children.Add(CreateRowAction(provider, "CashierIcon", "HasCashier", "OpenCashierCommand", "RentCashierPiece"));

            return rowActions;
        }

        private static ToolbarAction CreateRowAction(IServiceProvider provider, string iconKey, string visibilityPath, string commandName, string textKey)
        {
            var action = new ToolbarAction();

            ApplyValue(action, ToolbarAction.IconProperty, new StaticResourceExtension(iconKey).ProvideValue(provider));

            action.Bind(Visual.IsVisibleProperty, (IBinding)new Binding(visibilityPath));

            // The row's DataContext is the lease itself, so the command is looked up on the
            // enclosing UserControl's DataContext, the page view model, rather than on the row.
            action.Bind(ToolbarAction.CommandProperty, (IBinding)new Binding("DataContext." + commandName)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                }
            });

            // An empty binding passes the row's lease as the command parameter, telling the shared
            // page command which lease to act on.
            action.Bind(ToolbarAction.CommandParameterProperty, (IBinding)new Binding());

            ApplyValue(action, ToolbarAction.TextProperty, new LanguageLocalizeExtension(textKey).ProvideValue(provider));

            return action;
        }

        /// <summary>
        /// Markup extensions may return a binding, an observable or a plain value; each needs a
        /// different way of being applied, and SetValue on a binding would store the binding object
        /// itself.
        /// </summary>
        private static void ApplyValue(AvaloniaObject target, AvaloniaProperty property, object? value)
        {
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
