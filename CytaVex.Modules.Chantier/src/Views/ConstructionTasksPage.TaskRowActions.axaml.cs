/*
 * Builds the action menu shown on each task row and handles clicks on ticket attachment links.
 * BuildTaskRowActions stacks six toolbar actions made by CreateTaskAction. Each is shown or hidden
 * by a flag on the row's item and runs a command on the page's view model with that item as
 * parameter. OpenAttachment opens a ticket URL through the shell.
 */
using System;
using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views;

public partial class ConstructionTasksPage : ReactiveUserControl<ConstructionTasksViewModel>
{
    private Control BuildTaskRowActions()
    {
        var actions = new StackPanel();
        // Insertion order is display order; Start and Force share the arrow icon and differ only
        // by their text.
        actions.Children.Add(CreateTaskAction("ArrowRightIcon", "CanStart", "StartCommand", "ConstructionTaskStart"));
        actions.Children.Add(CreateTaskAction("ArrowRightIcon", "CanForce", "BeginForceCommand", "ConstructionTaskForce"));
        actions.Children.Add(CreateTaskAction("UserTickedIcon", "CanComplete", "CompleteCommand", "ConstructionTaskComplete"));
        actions.Children.Add(CreateTaskAction("EditIcon", "CanEdit", "EditCommand", "Edit"));
        actions.Children.Add(CreateTaskAction("ReceiptIcon", "CanOrder", "OrderCommand", "TaskOrder"));
        actions.Children.Add(CreateTaskAction("CancelIcon", "CanCancel", "BeginCancelCommand", "Cancel"));

        var rowActions = new RowActions
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            Actions = actions,
        };
        rowActions.Classes.Add("IsClickAbleElement");
        return rowActions;
    }

    private ToolbarAction CreateTaskAction(string iconKey, string visibilityPath, string commandName, string textKey)
    {
        var action = new ToolbarAction();
        action.SetValue(ToolbarAction.IconProperty, this.FindResource(iconKey));
        // A path-only binding resolves against the action's inherited DataContext, so each button
        // follows its row's flag, such as CanStart.
        action.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
        // Commands live on the page's view model, not the row, so the binding climbs to the
        // nearest UserControl and reads its DataContext; "StartCommand" becomes
        // DataContext.StartCommand.
        action.Bind(ToolbarAction.CommandProperty, new Binding($"DataContext.{commandName}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl),
            },
        });
        // An empty binding yields the DataContext itself, so the command receives the row item.
        action.Bind(ToolbarAction.CommandParameterProperty, new Binding());

        // The localize extension can return either a binding or a plain value, so both outcomes
        // are handled.
        var text = new LanguageLocalizeExtension(textKey).ProvideValue(null!);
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

    private void OpenAttachment(object? sender, RoutedEventArgs e)
    {
        if (sender is not InlineLink link)
        {
            return;
        }

        if (link.Tag is not ConstructionTaskTicket ticket)
        {
            return;
        }

        var url = ticket.Url;
        if (string.IsNullOrEmpty(url))
        {
            return;
        }

        // Relative URLs and any scheme other than http or https are ignored before anything
        // reaches the shell.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            return;
        }

        Process.Start(new ProcessStartInfo
        {
            FileName = uri.AbsoluteUri,
            UseShellExecute = true,
        });
    }
}
