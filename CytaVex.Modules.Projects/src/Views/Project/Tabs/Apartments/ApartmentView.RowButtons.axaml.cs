/*
 * Builds the right-aligned row of action buttons for an apartment row: an edit/save pair sharing
 * one grid cell, followed by a delete button. Build_21 lays out the panel and calls
 * CreateIconButton for each button. CreateIconButton binds the button's command by path against
 * the inherited data context and takes the icon geometry and fill from resources.
 * SetLocalizedToolTip then attaches a localized tooltip. Edit and Save bind visibility to
 * IsEditing with opposite sense, so one replaces the other.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using cytaVex.apps.MVVM.Extensions;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Apartments;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Apartments;

public partial class ApartmentView : ReactiveUserControl<ApartmentViewModel>
{
    private partial class XamlClosure_3
    {
        public static object Build_21(IServiceProvider serviceProvider)
        {
            var panel = new StackPanel
            {
                Margin = new Thickness(0, 0, 18, 0),
                Spacing = 12,
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right
            };

            // Edit and Save sit in the same Grid cell and overlap in one spot, so only their
            // visibility decides which one is seen.
            var editSaveGrid = new Grid();
            panel.Children.Add(editSaveGrid);

            var editButton = CreateIconButton(serviceProvider, "Edit", "EditCommand", "EditIcon", "BlueBrush", 14);
            // The leading "!" negates the bound value, so Edit shows while IsEditing is false.
            editButton.Bind(Visual.IsVisibleProperty, new Binding("!IsEditing"));
            editSaveGrid.Children.Add(editButton);

            var saveButton = CreateIconButton(serviceProvider, "Save", "SaveCommand", "SaveIcon", "GreenBrush", 15);
            saveButton.Bind(Visual.IsVisibleProperty, new Binding("IsEditing"));
            editSaveGrid.Children.Add(saveButton);

            var deleteButton = CreateIconButton(serviceProvider, "Delete", "DeleteCommand", "TrashBinIcon", "RedBrush3", 14);
            panel.Children.Add(deleteButton);

            return panel;
        }

        private static Button CreateIconButton(IServiceProvider serviceProvider, string toolTipKey, string commandPath, string iconKey, string brushKey, double iconHeight)
        {
            var button = new Button
            {
                Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
                VerticalAlignment = VerticalAlignment.Center
            };
            SetLocalizedToolTip(button, toolTipKey, serviceProvider);
            button.Classes.Add("NoPadding");
            // The command is looked up by path on the button's data context, so the row's view
            // model must expose a property with this name.
            button.Bind(Button.CommandProperty, new Binding(commandPath));

            var icon = new Path { Stretch = Stretch.Uniform };
            // Resource observables re-resolve if the keyed resource changes, rather than reading
            // it once.
            icon.Bind(Path.DataProperty, icon.GetResourceObservable(iconKey));
            icon.Bind(Shape.FillProperty, icon.GetResourceObservable(brushKey));

            // The Viewbox scales the uniformly stretched path to the given height: 14 for Edit and
            // Delete, 15 for Save.
            button.Content = new Viewbox
            {
                Height = iconHeight,
                Child = icon
            };

            return button;
        }

        private static void SetLocalizedToolTip(Control control, string key, IServiceProvider serviceProvider)
        {
            var value = new LanguageLocalizeExtension(key).ProvideValue(serviceProvider);
            // The extension can return a binding or a plain value. A binding must be attached with
            // Bind, and any other value is set directly.
            if (value is IBinding binding)
            {
                control.Bind(ToolTip.TipProperty, binding);
            }
            else
            {
                ToolTip.SetTip(control, value);
            }
        }
    }
}
