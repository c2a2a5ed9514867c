/*
 * Builds, in code, the right-aligned row of icon buttons for a local: Edit and Save, then Delete.
 * Each button binds its command, and optionally its visibility, by property path against the
 * inherited DataContext. Its tooltip comes from the localization extension. Its icon geometry and
 * brush are looked up by resource key, first on this control's tree and then in application
 * resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using cytaVex.apps.MVVM.Extensions;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Locals;
using ReactiveUI;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Locals
{
    public partial class LocalView : ReactiveUserControl<LocalViewModel>
    {
        private Control BuildLocalActionsPanel()
        {
            var panel = new StackPanel
            {
                Margin = new Thickness(0, 0, 18, 0),
                Spacing = 12,
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right
            };

            // A Grid with no rows or columns stacks both buttons in one cell, and the opposite
            // IsEditing bindings make exactly one of them visible.
            var editSaveGrid = new Grid();
            editSaveGrid.Children.Add(CreateActionButton("Edit", "!IsEditing", "EditCommand", "EditIcon", "BlueBrush", 14));
            editSaveGrid.Children.Add(CreateActionButton("Save", "IsEditing", "SaveCommand", "SaveIcon", "GreenBrush", 15));
            panel.Children.Add(editSaveGrid);

            panel.Children.Add(CreateActionButton("Delete", null, "DeleteCommand", "TrashBinIcon", "RedBrush3", 14));

            return panel;
        }

        private Button CreateActionButton(string tipKey, string? visibilityPath, string commandPath, string iconKey, string fillKey, double iconHeight)
        {
            var button = new Button();
            SetLocalizedTip(button, tipKey);

            // A null path leaves the button always visible, as for Delete.
            if (visibilityPath != null)
            {
                button.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
            }

            button.Classes.Add("NoPadding");
            button.Background = new ImmutableSolidColorBrush(Colors.Transparent);
            button.VerticalAlignment = VerticalAlignment.Center;
            // The Binding has no source, so it resolves against the DataContext.
            button.Bind(Button.CommandProperty, new Binding(commandPath));

            var icon = new Path
            {
                Data = FindStaticResource(iconKey) as Geometry,
                Stretch = Stretch.Uniform,
                Fill = FindStaticResource(fillKey) as IBrush
            };

            // The Viewbox scales the uniformly stretched path to the given height, for example 15
            // for Save and 14 for the others.
            button.Content = new Viewbox
            {
                Height = iconHeight,
                Child = icon
            };

            return button;
        }

        private static void SetLocalizedTip(Control control, string key)
        {
            object value = new LanguageLocalizeExtension(key).ProvideValue(null!);
            // A binding result is bound, so the tip follows its updates; any other value is set
            // once.
            if (value is IBinding binding)
            {
                control.Bind(ToolTip.TipProperty, binding);
            }
            else
            {
                ToolTip.SetTip(control, value);
            }
        }

        private object? FindStaticResource(string key)
        {
            if (this.TryFindResource(key, out var value))
            {
                return value;
            }

            // Reached only when this control's own lookup fails.
            if (Application.Current != null && Application.Current.TryFindResource(key, out value))
            {
                return value;
            }

            return null;
        }
    }
}
