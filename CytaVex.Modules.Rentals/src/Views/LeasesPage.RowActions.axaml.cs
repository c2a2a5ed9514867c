/*
 * Builds the action menu for a row of the leases list. BuildRowActions puts fourteen ToolbarAction
 * items, each made by CreateRowAction, into a StackPanel held by a RowActions control. Each item
 * can show or hide through a property of the row's data context. Its command is looked up by name
 * on the DataContext of the nearest UserControl ancestor, and the row's data context is passed as
 * the command parameter. Item text comes from the localization extension through the caller's
 * service provider.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Rentals.ViewModels;

namespace CytaVex.Modules.Rentals.Views;

public partial class LeasesPage : ReactiveUserControl<LeasesViewModel>
{
    private static Control BuildRowActions(IServiceProvider serviceProvider)
    {
        var rowActions = new RowActions();
        rowActions.Classes.Add("IsClickAbleElement");
        rowActions.HorizontalAlignment = HorizontalAlignment.Center;

        var actions = new StackPanel();
        rowActions.Actions = actions;

        // The visibility path in each call is relative to the row's data context, and a null path
        // leaves the item always shown; for example, "!IsDraft" negates IsDraft so Rents appears
        // only for rows that are not drafts.
        actions.Children.Add(CreateRowAction(serviceProvider, "OpenInNewWindowIcon", null, "OpenCommand", "LeaseOpen"));
        actions.Children.Add(CreateRowAction(serviceProvider, "UserTickedIcon", "IsDraft", "ActivateCommand", "LeaseActivate"));
        actions.Children.Add(CreateRowAction(serviceProvider, "ReceiptIcon", "!IsDraft", "ToggleRentsCommand", "Rents"));
        actions.Children.Add(CreateRowAction(serviceProvider, "EditIcon", "IsDraft", "EditCommand", "Edit"));
        actions.Children.Add(CreateRowAction(serviceProvider, "DocumentFileIcon", null, "PrintLetterCommand", "CompanyDocumentPrint"));
        actions.Children.Add(CreateRowAction(serviceProvider, "RotateIcon", "CanRenew", "RenewCommand", "LeaseRenew"));
        actions.Children.Add(CreateRowAction(serviceProvider, "GraphUpIcon", "HasIndexation", "IndexationCommand", "LeaseIndexationAction"));
        actions.Children.Add(CreateRowAction(serviceProvider, "CashierIcon", "CanSettleDeposit", "BeginDepositCommand", "LeaseDepositAction"));
        actions.Children.Add(CreateRowAction(serviceProvider, "DocumentFileIcon", null, "EntryInspectionCommand", "InspectionEntryAction"));
        actions.Children.Add(CreateRowAction(serviceProvider, "DocumentFileIcon", null, "ExitInspectionCommand", "InspectionExitAction"));
        actions.Children.Add(CreateRowAction(serviceProvider, "CashierIcon", "HasListing", "ChargesCommand", "LeaseChargesAction"));
        actions.Children.Add(CreateRowAction(serviceProvider, "CalenderIcon", "CanNotice", "BeginNoticeCommand", "LeaseNoticeAction"));
        actions.Children.Add(CreateRowAction(serviceProvider, "CancelIcon", "IsActive", "BeginTerminateCommand", "LeaseTerminate"));
        actions.Children.Add(CreateRowAction(serviceProvider, "DeleteUnfilledIcon", "IsDraft", "DeleteCommand", "Delete"));

        return rowActions;
    }

    private static ToolbarAction CreateRowAction(IServiceProvider serviceProvider, string iconKey, string? visibleWhen, string commandName, string textKey)
    {
        var action = new ToolbarAction();
        // If there is no current application, the lookup is skipped and the icon is null.
        action.SetValue(ToolbarAction.IconProperty, Application.Current?.FindResource(iconKey));

        if (visibleWhen != null)
            action.Bind(Visual.IsVisibleProperty, new Binding(visibleWhen));

        // Commands are read from the ancestor UserControl's DataContext, not the row's, so one
        // command instance serves every row.
        action.Bind(ToolbarAction.CommandProperty, new Binding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        // A path-less binding passes the row's own data context as the parameter, which lets the
        // shared command tell which row was clicked.
        action.Bind(ToolbarAction.CommandParameterProperty, new Binding());

        var text = new LanguageLocalizeExtension(textKey).ProvideValue(serviceProvider);
        // The localization extension may return either a binding or a plain value, so the text is
        // bound in the first case and set once in the second.
        if (text is IBinding textBinding)
            action.Bind(ToolbarAction.TextProperty, textBinding);
        else
            action.SetValue(ToolbarAction.TextProperty, text);

        return action;
    }
}
