/*
 * Builds the action controls shown for a row, in code rather than markup. BuildRowActions stacks
 * toolbar actions into a RowActions host. The cheque-only actions and the permanent delete each
 * sit in their own panel, so one visibility binding covers each group. CreateRowAction builds each
 * action: it looks up the icon resource, binds optional visibility to the row, binds the command
 * to the page's view model and passes the row as the parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Cashiers;
using CytaVex.Modules.Cashier.ViewModels;

namespace CytaVex.Modules.Cashier.Views;

public partial class CashierPage : ReactiveUserControl<CashierViewModel>
{
    private Control BuildRowActions(IServiceProvider serviceProvider)
    {
        var rowActions = new RowActions
        {
            HorizontalAlignment = HorizontalAlignment.Center
        };
        rowActions.Classes.Add("IsClickAbleElement");

        var actions = new StackPanel();
        rowActions.Actions = actions;

        actions.Children.Add(CreateRowAction(serviceProvider, "EditIcon", "!IsRemoved", "EditCashierCommand", "Edit"));

        var chequeActions = new StackPanel { Spacing = 0 };
        // The panel's visibility comes from the EqualityConverter resource, applied to the row's
        // CashierType with CashierType.Cheque as the parameter.
        chequeActions.Bind(Visual.IsVisibleProperty, new Binding("CashierType")
        {
            Converter = (IValueConverter)this.FindResource("EqualityConverter"),
            ConverterParameter = CashierType.Cheque
        });
        chequeActions.Children.Add(CreateRowAction(serviceProvider, "BuildingIcon", "!IsRemoved", "MarkChequeDepositedCommand", "Deposited"));
        chequeActions.Children.Add(CreateRowAction(serviceProvider, "CashierIcon", "!IsRemoved", "MarkChequeClearedCommand", "Cleared"));
        chequeActions.Children.Add(CreateRowAction(serviceProvider, "AlertIcon", "!IsRemoved", "MarkChequeBouncedCommand", "Bounced"));
        actions.Children.Add(chequeActions);

        // Print passes a null path, so no IsRemoved binding is set and removed rows keep it.
        actions.Children.Add(CreateRowAction(serviceProvider, "PrintUnfilledIcon", null, "PrintCashierCommand", "Print"));
        actions.Children.Add(CreateRowAction(serviceProvider, "DeleteUnfilledIcon", "!IsRemoved", "DeleteCashierCommand", "Delete"));

        var hardDeleteActions = new StackPanel { Spacing = 0 };
        // A Binding with no path hands the row's DataContext itself to PermissionConverter, with
        // the hard-delete permission name as the parameter.
        hardDeleteActions.Bind(Visual.IsVisibleProperty, new Binding
        {
            Converter = (IValueConverter)this.FindResource("PermissionConverter"),
            ConverterParameter = "Permissions.Cashiers.Cashiers.HardDelete"
        });
        // Binding IsRemoved without the negation makes this action the reverse of Delete: it
        // appears only on removed rows.
        hardDeleteActions.Children.Add(CreateRowAction(serviceProvider, "DeleteUnfilledIcon", "IsRemoved", "PurgeCashierCommand", "DeletePermanently"));
        actions.Children.Add(hardDeleteActions);

        return rowActions;
    }

    private ToolbarAction CreateRowAction(IServiceProvider serviceProvider, string iconKey, string? visibilityPath, string commandName, string textKey)
    {
        var action = new ToolbarAction();
        action.SetValue(ToolbarAction.IconProperty, this.FindResource(iconKey));

        // Paths such as "!IsRemoved" use Avalonia's negation prefix.
        if (visibilityPath != null)
        {
            action.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
        }

        // Commands live on the nearest UserControl's view model, not on the row item, so the path
        // climbs to that DataContext; Binding(".") then passes the row itself.
        action.Bind(ToolbarAction.CommandProperty, new Binding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        });
        action.Bind(ToolbarAction.CommandParameterProperty, new Binding("."));

        // ProvideValue may return a binding or a plain value; a binding must go through Bind so
        // the text follows it.
        var text = new LanguageLocalizeExtension(textKey).ProvideValue(serviceProvider);
        if (text is IBinding textBinding)
        {
            action.Bind(ToolbarAction.TextProperty, textBinding);
        }
        else
        {
            action.SetValue(ToolbarAction.TextProperty, text);
        }

        return action;
    }
}
