/*
 * Builds two cell templates in code for the project list rows. The name cell shows the row's Name
 * above its Address. The actions cell holds edit and delete buttons. Each button gets its command
 * from the DataContext of the nearest enclosing UserControl, and its command parameter is the row
 * item itself. Resources and localized text can come back either as plain values or as bindings,
 * so SetOrBind applies whichever form it receives.
 */
namespace CytaVex.Modules.Promotions.Views.ProjectsList;

using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Promotions.ViewModels.ProjectsList;

public partial class ProjectListPage : ReactiveUserControl<ProjectListViewModel>
{
    private Control BuildNameCell()
    {
        var panel = new StackPanel();
        // FindResource may return a plain spacing value or a binding, so SetOrBind picks the
        // matching way to apply it.
        SetOrBind(panel, StackPanel.SpacingProperty, this.FindResource("GapTight"));
        panel.VerticalAlignment = VerticalAlignment.Center;

        var title = new TextBlock();
        panel.Children.Add(title);
        title.Classes.Add("RowTitle");
        // A binding with no source resolves against the inherited DataContext, which here is the
        // row item. Address below reads from that same item.
        title.Bind(TextBlock.TextProperty, new Binding("Name"));
        title.TextTrimming = TextTrimming.CharacterEllipsis;

        var meta = new TextBlock();
        panel.Children.Add(meta);
        meta.Classes.Add("RowMeta");
        meta.Bind(TextBlock.TextProperty, new Binding("Address"));
        meta.TextTrimming = TextTrimming.CharacterEllipsis;

        return panel;
    }

    private Control BuildDraftActionsCell()
    {
        var rowActions = new RowActions();
        rowActions.Classes.Add("IsClickAbleElement");
        rowActions.HorizontalAlignment = HorizontalAlignment.Center;

        var actionsPanel = new StackPanel();
        // The panel is assigned as the Actions content first, and the buttons are appended to it
        // afterwards.
        rowActions.Actions = actionsPanel;
        actionsPanel.Children.Add(CreateRowAction("EditIcon", "EditProjectCommand", "Edit"));
        actionsPanel.Children.Add(CreateRowAction("DeleteUnfilledIcon", "DeleteProjectCommand", "Delete"));

        return rowActions;
    }

    private ToolbarAction CreateRowAction(string iconKey, string commandName, string textKey)
    {
        var action = new ToolbarAction();
        SetOrBind(action, ToolbarAction.IconProperty, this.FindResource(iconKey));
        // For example, "EditProjectCommand" becomes the path DataContext.EditProjectCommand on the
        // ancestor UserControl, reaching past the row item to the page's view model.
        action.Bind(ToolbarAction.CommandProperty, new Binding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        });
        // An empty binding passes the current DataContext, the row item, as the command parameter.
        action.Bind(ToolbarAction.CommandParameterProperty, new Binding());
        SetOrBind(action, ToolbarAction.TextProperty, new LanguageLocalizeExtension(textKey).ProvideValue(null!));
        return action;
    }

    private static void SetOrBind(AvaloniaObject target, AvaloniaProperty property, object? value)
    {
        // A binding is attached with Bind so the property follows its source. Any other value,
        // including null, is stored directly.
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
