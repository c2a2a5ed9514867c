/*
 * Builds the per-row action buttons for the apartments view in code: print and merge actions
 * placed inside a centered RowActions control. Each action gets its icon from a resource key, its
 * command by name from the hosting UserControl's data context, the row item as its parameter, and
 * localized text.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;

public partial class ProjectApartmentTab : ReactiveUserControl<OverviewTabViewModel>
{
    private static Control BuildApartmentRowActions(IServiceProvider serviceProvider)
    {
        var actions = new StackPanel();
        actions.Children.Add(CreateRowAction(serviceProvider, "PrintIcon", "PrintApartmentCommand", "Print"));
        actions.Children.Add(CreateRowAction(serviceProvider, "MergeIcon", "MergeFromTabCommand", "MergeApartments"));

        return new RowActions
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Actions = actions
        };
    }

    private static ToolbarAction CreateRowAction(IServiceProvider serviceProvider, string iconKey, string commandName, string textKey)
    {
        var action = new ToolbarAction();

        action.Bind(ToolbarAction.IconProperty, action.GetResourceObservable(iconKey));

        // The row's own DataContext is the row item, so the command is looked up on the nearest
        // ancestor UserControl's DataContext instead.
        action.Bind(ToolbarAction.CommandProperty, new Binding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        });

        // "." binds to the action's own DataContext, which is the row item, so the command
        // receives the row that was clicked.
        action.Bind(ToolbarAction.CommandParameterProperty, new Binding("."));

        var text = new LanguageLocalizeExtension(textKey).ProvideValue(serviceProvider);
        // The localization extension can yield either a binding, which is attached, or a plain
        // value, which is set once.
        if (text is IBinding binding)
            action.Bind(ToolbarAction.TextProperty, binding);
        else
            action.SetValue(ToolbarAction.TextProperty, text);

        return action;
    }
}
