/*
 * Builds the action buttons shown on each project card: edit, print, letter print, recalculate and
 * delete, stacked inside a RowActions control. Each action takes its icon from resources and binds
 * its command by name to the enclosing UserControl's data context. It passes the card's own data
 * context as the command parameter and, when given a permission key, binds its visibility through
 * a permission converter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Promotions.ViewModels.ProjectsList;

namespace CytaVex.Modules.Promotions.Views.ProjectsList;

public partial class ProjectListPage : ReactiveUserControl<ProjectListViewModel>
{
	private Control BuildProjectCardActions()
	{
		var actions = new StackPanel();
		actions.Children.Add(CreateAction("EditIcon", "EditProjectCommand", "Edit", "Permissions.Projects.Projects.Update"));
		actions.Children.Add(CreateAction("PrintUnfilledIcon", "PrintProjectCommand", "Print", null));
		actions.Children.Add(CreateAction("DocumentFileIcon", "PrintLetterCommand", "CompanyDocumentPrint", null));
		actions.Children.Add(CreateAction("RotateIcon", "RecalculateProjectCommand", "RecalculateProject", "Permissions.Projects.Projects.Update"));
		actions.Children.Add(CreateAction("DeleteUnfilledIcon", "DeleteProjectCommand", "Delete", "Permissions.Projects.Projects.Delete"));

		return new RowActions { Actions = actions };
	}

	private ToolbarAction CreateAction(string iconKey, string commandName, string textKey, string? permission)
	{
		var action = new ToolbarAction();
		action.SetValue(ToolbarAction.IconProperty, this.FindResource(iconKey));

		// Actions passed a null permission, print and letter print here, get no visibility
		// binding.
		if (permission != null)
		{
			action.Bind(IsVisibleProperty, new Binding
			{
				Converter = (IValueConverter?)this.FindResource("PermissionConverter"),
				ConverterParameter = permission
			});
		}

		// The command lives on the page's view model, so the binding walks up to the nearest
		// UserControl instead of using the card's data context.
		action.Bind(ToolbarAction.CommandProperty, new Binding($"DataContext.{commandName}")
		{
			RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
		});
		// An empty Binding passes the card's current data context as the parameter.
		action.Bind(ToolbarAction.CommandParameterProperty, new Binding());

		// The localize extension may return a binding or a plain value, so each case is applied
		// differently.
		var text = new LanguageLocalizeExtension(textKey).ProvideValue(null!);
		if (text is IBinding binding)
		{
			action.Bind(ToolbarAction.TextProperty, binding);
		}
		else
		{
			action.SetValue(ToolbarAction.TextProperty, text);
		}

		return action;
	}
}
