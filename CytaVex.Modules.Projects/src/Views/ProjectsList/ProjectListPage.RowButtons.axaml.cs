/*
 * Builds, in code, the edit and delete buttons shown in each project row. Each builder gets a
 * styled button from CreateRowActionButton, sets a white Border as its content, and lets
 * FillRoundIcon turn that border into a round badge holding a vector icon. The serviceProvider is
 * passed down so the localization and static resource markup extensions can resolve their values
 * outside XAML.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using cytaVex.apps.MVVM.Extensions;
using cytaVex.apps.MVVM.Utilitys.Apis;
using cytaVex.Modules.Projects.ViewModels.ProjectsList;
using System;
using System.Reactive.Linq;
using static cytaVex.Core.Config.CytaVexGlobals;

namespace cytaVex.Modules.Projects.Views.ProjectsList;

public partial class ProjectListPage : ReactiveUserControl<ProjectListViewModel>
{
    private static object BuildEditProjectButton(IServiceProvider serviceProvider)
    {
        // The edit button gets the classes Main, Update and IsClickAbleElement, and its tooltip
        // comes from the EditProject key.
        var button = CreateRowActionButton(serviceProvider, "EditProject", "DataContext.EditProjectCommand", "Main", "Update", "IsClickAbleElement");

        var border = new Border
        {
            Background = new ImmutableSolidColorBrush(0xFFFFFFFF)
        };
        button.Content = border;

        FillRoundIcon(serviceProvider, border, 10d, "EditIcon", new ImmutableSolidColorBrush(0xFF808080), Stretch.Fill);
        return button;
    }

    private static object BuildDeleteProjectButton(IServiceProvider serviceProvider)
    {
        // Unlike edit, delete gets no Update class; its red outline and red icon come from the
        // brushes set here.
        var button = CreateRowActionButton(serviceProvider, "DeleteProject", "DataContext.DeleteProjectCommand", "Main", "IsClickAbleElement");

        var border = new Border
        {
            Background = new ImmutableSolidColorBrush(0xFFFFFFFF),
            BorderBrush = new ImmutableSolidColorBrush(0xFFFF0000),
            BorderThickness = new Thickness(1d)
        };
        button.Content = border;

        FillRoundIcon(serviceProvider, border, 8d, "TrashBinIcon", new ImmutableSolidColorBrush(0xFFFF0000), Stretch.Uniform);
        return button;
    }

    private static Button CreateRowActionButton(IServiceProvider serviceProvider, string toolTipKey, string commandPath, params string[] classes)
    {
        var button = new Button();
        // Classes are added in the given order; an empty array adds none.
        foreach (var styleClass in classes)
        {
            button.Classes.Add(styleClass);
        }

        ToolTip.SetTip(button, new LanguageLocalizeExtension(toolTipKey).ProvideValue(serviceProvider));
        button.HorizontalAlignment = HorizontalAlignment.Center;
        button.VerticalAlignment = VerticalAlignment.Center;

        // Each row's DataContext is its item, so the command path starts at the nearest
        // UserControl ancestor and reaches the page's view model through its DataContext.
        button.Bind(Button.CommandProperty, new Binding(commandPath)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        });
        // The path "." binds to the row's own DataContext, so the command receives that row's
        // item.
        button.Bind(Button.CommandParameterProperty, new Binding("."));
        return button;
    }

    private static void FillRoundIcon(IServiceProvider serviceProvider, Border border, double iconWidth, string iconKey, IBrush iconFill, Stretch iconStretch)
    {
        border.Classes.Add("IsClickAbleElement");
        // A radius of 100 is more than half of 25, so the square border is drawn as a circle.
        border.CornerRadius = new CornerRadius(100d);
        border.Height = 25d;
        border.Width = 25d;

        // Width is 10 for edit and 8 for delete; the Viewbox scales the path to fit that width.
        var viewbox = new Viewbox
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Width = iconWidth
        };
        border.Child = viewbox;

        var path = new Path();
        viewbox.Child = path;
        // If the resource is not a Geometry, the cast yields null and the path draws nothing.
        path.Data = new StaticResourceExtension(iconKey).ProvideValue(serviceProvider) as Geometry;
        path.Fill = iconFill;
        path.Stretch = iconStretch;
    }
}
