/*
 * Builds the action strip shown on each agenda row in code, not markup: five toolbar actions
 * (open, edit, mark honored, mark missed, delete) stacked in a panel and wrapped in a centred
 * RowActions control. Each action comes from CreateToolbarAction, which binds the command by name
 * on the nearest ancestor UserControl's DataContext, while the row's own data context supplies
 * only the command parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Agenda.ViewModels;

namespace CytaVex.Modules.Agenda.Views;

public partial class AgendasListPage : ReactiveUserControl<AgendasListViewModel>
{
    private Control BuildAgendaRowActions()
    {
        var actions = new StackPanel();

        // An empty Binding passes the row's whole data context as the parameter.
        actions.Children.Add(CreateToolbarAction("OpenInNewWindowIcon", "OpenAgendaViewCommand", new Binding(), "Open"));
        actions.Children.Add(CreateToolbarAction("EditIcon", "EditAgendaCommand", new Binding(), "Edit"));

        // The parameter is the row's Id with a status suffix, so Id 42 yields "42|Completed" for
        // the shared SetStatusCommand.
        var markHonored = CreateToolbarAction("UserTickedIcon", "SetStatusCommand",
            new Binding("Id") { StringFormat = "{0}|Completed" }, "AgendaMarkHonored");
        // The "!" negates IsClosed, hiding this action once the row is closed.
        markHonored.Bind(Visual.IsVisibleProperty, new Binding("!IsClosed"));
        actions.Children.Add(markHonored);

        var markMissed = CreateToolbarAction("CancelIcon", "SetStatusCommand",
            new Binding("Id") { StringFormat = "{0}|Missed" }, "AgendaMarkMissed");
        markMissed.Bind(Visual.IsVisibleProperty, new Binding("!IsClosed"));
        actions.Children.Add(markMissed);

        actions.Children.Add(CreateToolbarAction("DeleteUnfilledIcon", "DeleteAgendaCommand", new Binding(), "Delete"));

        var rowActions = new RowActions
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            Actions = actions
        };
        rowActions.Classes.Add("IsClickAbleElement");

        return rowActions;
    }

    private ToolbarAction CreateToolbarAction(string iconKey, string commandName, IBinding commandParameter, string textKey)
    {
        var action = new ToolbarAction();

        action.SetValue(ToolbarAction.IconProperty, this.FindResource(iconKey));

        // Looking up the ancestor UserControl gives the command from that control's DataContext
        // rather than from the row's data context.
        action.Bind(ToolbarAction.CommandProperty, new Binding($"DataContext.{commandName}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });

        action.Bind(ToolbarAction.CommandParameterProperty, commandParameter);

        // ProvideValue may return a binding or a plain value, so the text is bound in the first
        // case and set directly otherwise.
        var text = new LanguageLocalizeExtension(textKey).ProvideValue(null!);
        if (text is IBinding textBinding)
            action.Bind(ToolbarAction.TextProperty, textBinding);
        else
            action.SetValue(ToolbarAction.TextProperty, text);

        return action;
    }
}
