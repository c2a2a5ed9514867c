/*
 * Builds, in code, a right-aligned horizontal row of icon buttons for one parking item: an
 * edit/save pair sharing one slot, followed by a delete button. Each button binds its command by
 * path against the data context it inherits, gets a tooltip from a key, and draws an icon whose
 * geometry and fill are looked up as resources by key.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using cytaVex.apps.MVVM.Extensions;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Parkings;
using Path = Avalonia.Controls.Shapes.Path;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Parkings;

public partial class ParkingView : ReactiveUserControl<ParkingViewModel>
{
    private partial class XamlClosure_13
    {
        public static object Build_19(IServiceProvider serviceProvider)
        {
            var panel = new StackPanel
            {
                Margin = new Thickness(0d, 0d, 18d, 0d),
                Spacing = 12d,
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right
            };

            // A grid with no row or column definitions puts both children in the same cell, so
            // edit and save overlap and their opposite visibility bindings decide which one shows.
            var editSaveGrid = new Grid();
            panel.Children.Add(editSaveGrid);

            var editButton = CreateIconButton(serviceProvider, "Edit", "EditCommand", "EditIcon", "BlueBrush", 14d);
            // The "!" negates IsEditing, so this button is visible exactly when the save button is
            // hidden.
            editButton.Bind(Visual.IsVisibleProperty, new Binding("!IsEditing"));
            editSaveGrid.Children.Add(editButton);

            var saveButton = CreateIconButton(serviceProvider, "Save", "SaveCommand", "SaveIcon", "GreenBrush", 15d);
            saveButton.Bind(Visual.IsVisibleProperty, new Binding("IsEditing"));
            editSaveGrid.Children.Add(saveButton);

            var deleteButton = CreateIconButton(serviceProvider, "Delete", "DeleteCommand", "TrashBinIcon", "RedBrush3", 14d);
            panel.Children.Add(deleteButton);

            return panel;
        }

        /// <summary>
        /// The Viewbox height sets the icon size, and Uniform stretch keeps the geometry's aspect
        /// ratio within it.
        /// </summary>
        private static Button CreateIconButton(IServiceProvider serviceProvider, string toolTipKey, string commandPath, string iconKey, string brushKey, double iconHeight)
        {
            var button = new Button
            {
                Background = new ImmutableSolidColorBrush(16777215u),
                VerticalAlignment = VerticalAlignment.Center
            };
            ToolTip.SetTip(button, new LanguageLocalizeExtension(toolTipKey).ProvideValue(serviceProvider));
            button.Classes.Add("NoPadding");
            button.Bind(Button.CommandProperty, new Binding(commandPath));

            var icon = new Path
            {
                Stretch = Avalonia.Media.Stretch.Uniform
            };
            // Resource observables resolve the key from the icon's place in the tree and push a
            // new value whenever that resource changes.
            icon.Bind(Path.DataProperty, icon.GetResourceObservable(iconKey));
            icon.Bind(Avalonia.Controls.Shapes.Shape.FillProperty, icon.GetResourceObservable(brushKey));

            button.Content = new Viewbox
            {
                Height = iconHeight,
                Child = icon
            };

            return button;
        }
    }
}
