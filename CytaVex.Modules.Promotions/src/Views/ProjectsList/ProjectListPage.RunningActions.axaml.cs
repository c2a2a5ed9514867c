/*
 * Builds the actions cell for each project row: a RowActions control whose stack panel holds five
 * buttons for edit, print, letter print, recalculate and delete. Each button takes its icon from
 * resources, its command from the page's view model, the row's data context as parameter, and
 * localized text; permission-gated buttons show only when the converter allows.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Promotions.ViewModels.ProjectsList;

namespace CytaVex.Modules.Promotions.Views.ProjectsList;

public partial class ProjectListPage : ReactiveUserControl<ProjectListViewModel>
{
    private const string UpdatePermission = "Permissions.Projects.Projects.Update";
    private const string DeletePermission = "Permissions.Projects.Projects.Delete";

    private Control BuildActionsCell()
    {
        var rowActions = new RowActions();
        rowActions.Classes.Add("IsClickAbleElement");
        rowActions.HorizontalAlignment = HorizontalAlignment.Center;

        var actions = new StackPanel();
        rowActions.Actions = actions;

        actions.Children.Add(CreateRowAction("EditIcon", "EditProjectCommand", "Edit", UpdatePermission));
        actions.Children.Add(CreateRowAction("PrintUnfilledIcon", "PrintProjectCommand", "Print", null));
        actions.Children.Add(CreateRowAction("DocumentFileIcon", "PrintLetterCommand", "CompanyDocumentPrint", null));
        actions.Children.Add(CreateRowAction("RotateIcon", "RecalculateProjectCommand", "RecalculateProject", UpdatePermission));
        actions.Children.Add(CreateRowAction("DeleteUnfilledIcon", "DeleteProjectCommand", "Delete", DeletePermission));

        return rowActions;
    }

    private ToolbarAction CreateRowAction(string iconKey, string commandName, string textKey, string? permission)
    {
        var action = new ToolbarAction();
        action.SetValue(ToolbarAction.IconProperty, this.FindResource(iconKey));

        if (permission != null)
        {
            // A path-less binding hands the row's data context to the converter, with the
            // permission string as parameter.
            action.Bind(Visual.IsVisibleProperty, new Binding
            {
                Converter = (IValueConverter?)this.FindResource("PermissionConverter"),
                ConverterParameter = permission
            });
        }

        // Commands live on the page view model, not the row item, so the binding climbs to the
        // nearest UserControl and reads DataContext plus the command name.
        action.Bind(ToolbarAction.CommandProperty, new Binding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        });
        // An empty binding passes the row's own item, telling the command which project to act on.
        action.Bind(ToolbarAction.CommandParameterProperty, new Binding());
        Localize(action, ToolbarAction.TextProperty, textKey);

        return action;
    }

    private static void Localize(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        // The result may be a binding or a plain value; each case is applied differently.
        var value = new LanguageLocalizeExtension(key).ProvideValue(null!);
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
