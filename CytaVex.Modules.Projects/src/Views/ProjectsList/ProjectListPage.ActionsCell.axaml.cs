/*
 * Builds in code the actions cell for a project row: a toggle button with a vertical-dots icon
 * opens a popup to its left holding Edit, Delete and Print buttons. The toggle's IsChecked and the
 * popup's IsOpen are bound two-way, so the button and the popup stay in step. Each action button
 * takes its command by name from the DataContext of the nearest UserControl ancestor, and passes
 * its own DataContext as the parameter. Button labels are resolved through
 * LanguageLocalizeExtension with the service provider that BuildProjectActionsCell passes down.
 */
using System;
using System.Reactive;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using cytaVex.apps.MVVM.Extensions;
using cytaVex.Modules.Projects.ViewModels.ProjectsList;

namespace cytaVex.Modules.Projects.Views.ProjectsList;

public partial class ProjectListPage : ReactiveUserControl<ProjectListViewModel>
{
    /// <summary>
    /// Returns a Grid that holds both the toggle and the popup. Because the popup is a child of the
    /// grid, its content stays in the logical tree under the page, which the buttons' logical
    /// FindAncestor bindings rely on.
    /// </summary>
    private Control BuildProjectActionsCell(IServiceProvider serviceProvider)
    {
        var root = new Grid();
        root.Classes.Add("IsClickAbleElement");

        // The brush has alpha zero, so the button shows no fill of its own behind the dots icon.
        var toggleButton = new ToggleButton
        {
            Name = "ThreeDtoToggleButton",
            Classes = { "IsClickAbleElement" },
            Background = new ImmutableSolidColorBrush(Color.FromUInt32(0x00FFFFFF)),
            IsChecked = false,
            HorizontalContentAlignment = HorizontalAlignment.Right,
            VerticalContentAlignment = VerticalAlignment.Stretch,
            Content = new Viewbox
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Height = 16,
                Classes = { "IsClickAbleElement" },
                Child = new Path
                {
                    Data = this.FindResource("ThreeVerticalDotsIcon") as Geometry,
                    Fill = new ImmutableSolidColorBrush(Color.FromUInt32(0xFF808080)),
                    Stretch = Stretch.Uniform,
                },
            },
        };
        root.Children.Add(toggleButton);

        var popup = new Popup
        {
            Placement = PlacementMode.Left,
            PlacementTarget = toggleButton,
            IsLightDismissEnabled = true,
        };
        // Clicking the toggle opens the popup. When a light dismiss closes it, the binding writes
        // false back to IsChecked, so the next click opens it again.
        popup.Bind(Popup.IsOpenProperty, new Binding(nameof(ToggleButton.IsChecked))
        {
            Source = toggleButton,
            Mode = BindingMode.TwoWay,
        });

        popup.Child = new Border
        {
            Background = new ImmutableSolidColorBrush(Color.FromUInt32(0xFFFDFDFE)),
            BorderBrush = new ImmutableSolidColorBrush(Color.FromUInt32(0xFFE6E6E6)),
            BorderThickness = new Thickness(1),
            BoxShadow = BoxShadows.Parse("0 0 10 1 #F9F9F9"),
            CornerRadius = new CornerRadius(10),
            Width = 150,
            Child = new StackPanel
            {
                Spacing = 0,
                Margin = new Thickness(1),
                Children =
                {
                    CreateActionButton(serviceProvider, "EditProjectCommand", "EditIcon", "Edit",
                        new ImmutableSolidColorBrush(Color.FromUInt32(0xFF000000)), Stretch.Fill,
                        "HasLightHoverAndPressedBackground"),
                    CreateActionButton(serviceProvider, "DeleteProjectCommand", "TrashBinIcon", "Delete",
                        null, Stretch.Uniform,
                        "HasLightHoverAndPressedBackground", "RedTextOnHoverAndPressed"),
                    CreateActionButton(serviceProvider, "PrintProjectCommand", "PrintIcon", "Print",
                        null, Stretch.Uniform,
                        "HasLightHoverAndPressedBackground", "RedTextOnHoverAndPressed"),
                },
            },
        };
        root.Children.Add(popup);

        return root;
    }

    /// <summary>
    /// The classes array is added to the button as style classes. A null iconFill leaves the icon
    /// Path without a local Fill, as for Delete and Print.
    /// </summary>
    private Button CreateActionButton(IServiceProvider serviceProvider, string commandName, string iconKey,
        string textKey, IBrush? iconFill, Stretch iconStretch, params string[] classes)
    {
        var button = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Height = 40,
        };
        button.Classes.AddRange(classes);
        // The path is resolved against the nearest UserControl in the logical tree, so commandName
        // must match a command property on that control's DataContext. If the name does not match,
        // Command stays unset rather than throwing.
        button.Bind(Button.CommandProperty, new Binding($"DataContext.{commandName}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl),
                Tree = TreeType.Logical,
            },
        });
        // The "." path binds the button's own inherited DataContext, which is the row item the
        // cell belongs to. The command therefore receives that item as its parameter.
        button.Bind(Button.CommandParameterProperty, new Binding("."));

        var icon = new Viewbox
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Width = 11,
            Margin = new Thickness(0, 0, 4, 0),
            Child = new Path
            {
                Data = this.FindResource(iconKey) as Geometry,
                Fill = iconFill,
                Stretch = iconStretch,
            },
        };
        Grid.SetColumn(icon, 0);

        var text = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            TextAlignment = TextAlignment.Left,
            FontSize = 14,
            FontWeight = FontWeight.Medium,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(text, 1);
        SetLocalizedText(text, textKey, serviceProvider);

        // In the "Auto,*" layout the icon column is sized to the 11-wide icon plus its 4-unit
        // right margin, and the text fills the remaining width.
        button.Content = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            Margin = new Thickness(5, 0, 0, 0),
            Children = { icon, text },
        };

        return button;
    }

    private static void SetLocalizedText(TextBlock textBlock, string key, IServiceProvider serviceProvider)
    {
        // If the extension returns a binding, it is bound to Text so the text follows that
        // binding's value. Any other result is written once as a string, and a null result leaves
        // Text null.
        object value = new LanguageLocalizeExtension(key).ProvideValue(serviceProvider);
        if (value is IBinding binding)
        {
            textBlock.Bind(TextBlock.TextProperty, binding);
        }
        else
        {
            textBlock.Text = value?.ToString();
        }
    }
}
