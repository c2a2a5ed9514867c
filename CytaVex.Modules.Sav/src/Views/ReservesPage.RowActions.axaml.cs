/*
 * Builds in code the action strip shown on each reserve row. It is a RowActions control that holds
 * a StackPanel of ToolbarAction buttons. Each button gets its icon from a static resource and its
 * label from a localization key, both resolved through the given service provider. Visibility can
 * be bound to a property of the row. The command comes from the enclosing page's view model, and
 * the row itself is the parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.ReactiveUI;
using ReactiveUI;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Sav.ViewModels;

namespace CytaVex.Modules.Sav.Views;

/// <summary>Vue code-behind pour <see cref="ReservesPage"/>.</summary>
public partial class ReservesPage : ReactiveUserControl<ReservesViewModel>
{
    /// <summary>Construit la barre d'actions affichée sur chaque ligne de réserve.</summary>
    private static Control BuildReserveRowActions(IServiceProvider serviceProvider)
    {
        var rowActions = new RowActions();
        rowActions.Classes.Add("IsClickAbleElement");
        rowActions.HorizontalAlignment = HorizontalAlignment.Center;

        var actions = new StackPanel();
        rowActions.Actions = actions;

        // A null visibility binding leaves the detail action visible on every row.
        actions.Children.Add(CreateRowAction(serviceProvider, "OpenInNewWindowIcon", null, "DetailCommand", "ReserveDetailAction"));
        actions.Children.Add(CreateRowAction(serviceProvider, "AddUserIcon", new Binding("CanPlan"), "AssignCommand", "ReserveAssignAction"));
        actions.Children.Add(CreateRowAction(serviceProvider, "UserTickedIcon", new Binding("CanClose"), "BeginCloseCommand", "ReserveResolve"));
        actions.Children.Add(CreateRowAction(serviceProvider, "EditIcon", new Binding("CanEdit"), "EditCommand", "Edit"));
        actions.Children.Add(CreateRowAction(serviceProvider, "GalleryDefaultImageIcon", new Binding("HasResolutionPhoto"), "OpenPhotoCommand", "ReservePhotoOpen"));
        // The reassign and order actions appear only when the row's OrderNumber is neither null
        // nor empty. Reassign reuses AssignCommand with a different label.
        actions.Children.Add(CreateRowAction(serviceProvider, "CalenderIcon",
            new Binding("OrderNumber") { Converter = StringConverters.IsNotNullOrEmpty }, "AssignCommand", "ReserveReassignAction"));
        actions.Children.Add(CreateRowAction(serviceProvider, "DocumentFileIcon",
            new Binding("OrderNumber") { Converter = StringConverters.IsNotNullOrEmpty }, "OrderCommand", "ReserveOrderAction"));
        actions.Children.Add(CreateRowAction(serviceProvider, "EmailIcon", new Binding("HasLetter"), "LetterCommand", "ReserveLetter"));
        actions.Children.Add(CreateRowAction(serviceProvider, "CancelIcon", new Binding("CanClose"), "BeginRejectCommand", "ReserveReject"));

        return rowActions;
    }

    private static ToolbarAction CreateRowAction(IServiceProvider serviceProvider, string iconKey, IBinding? isVisible, string commandName, string textKey)
    {
        var action = new ToolbarAction();

        SetOrBind(action, ToolbarAction.IconProperty, new StaticResourceExtension(iconKey).ProvideValue(serviceProvider));

        if (isVisible != null)
        {
            action.Bind(Visual.IsVisibleProperty, isVisible);
        }

        // The command is looked up on the DataContext of the nearest UserControl ancestor rather
        // than on the row, so every row shares the page's commands. For example, "EditCommand"
        // becomes the path "DataContext.EditCommand".
        action.Bind(ToolbarAction.CommandProperty, new Binding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        // An empty Binding passes the row's own DataContext as the command parameter, so the
        // command knows which reserve it acts on.
        action.Bind(ToolbarAction.CommandParameterProperty, new Binding());

        SetOrBind(action, ToolbarAction.TextProperty, new LanguageLocalizeExtension(textKey).ProvideValue(serviceProvider));

        return action;
    }

    private static void SetOrBind(AvaloniaObject target, AvaloniaProperty property, object? value)
    {
        // When the markup extension yields a binding, it is attached so the property follows it.
        // Otherwise the value is set once.
        if (value is IBinding binding)
        {
            target.Bind(property, binding);
        }
        else
        {
            target.SetValue(property, value);
        }
    }
}
