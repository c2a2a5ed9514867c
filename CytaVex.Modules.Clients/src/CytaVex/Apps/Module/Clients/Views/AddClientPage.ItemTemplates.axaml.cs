/*
 * Builds in code, instead of markup, the visual tree for one selectable row on the add-client
 * page. The row is a 45-pixel header above a 1-pixel separator. Pressing anywhere in the header's
 * left column runs the item's SelectCommand, and the edit and delete toolbar actions run
 * EditCommand and DeleteCommand. All three commands get the DataContext of the element named
 * AddClientWindow as their parameter. Margins, corner radii, icons, brushes and localized text
 * come from markup extensions evaluated against the supplied service provider, and Apply either
 * binds or sets each result.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using Avalonia.Xaml.Interactions.Custom;
using Avalonia.Xaml.Interactivity;
using CytaVex.Apps.Module.Clients.ViewModels;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;

namespace CytaVex.Apps.Module.Clients.Views;

public partial class AddClientPage : ReactiveUserControl<AddClientViewModel>
{
    private partial class ItemTemplates
    {
        /// <summary>
        /// Each call returns a new, unattached tree. Bindings with no ElementName resolve against
        /// the DataContext of the row item once the tree is hosted.
        /// </summary>
        public static object BuildSelectableItem(IServiceProvider services)
        {
            var root = new Grid
            {
                RowDefinitions = new RowDefinitions
                {
                    new RowDefinition(new GridLength(45, GridUnitType.Pixel)),
                    new RowDefinition(new GridLength(1, GridUnitType.Pixel))
                }
            };

            var header = new Border
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            Grid.SetRow(header, 0);
            // The second binding negates IsSelected with the ! prefix, so styles can target the
            // selected and unselected states through separate classes.
            header.BindClass("IsSelected", new Binding("IsSelected"), null);
            header.BindClass("IsNotSelected", new Binding("!IsSelected"), null);
            root.Children.Add(header);

            var headerGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto))
                }
            };
            header.Child = headerGrid;

            // Giving the Border a Background makes its whole area hit-testable. With no
            // background, presses on empty space would fall through and selection would fire only
            // over the dot or the text.
            var selectArea = new Border
            {
                Background = new ImmutableSolidColorBrush(TransparentWhite),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            Grid.SetColumn(selectArea, 0);
            headerGrid.Children.Add(selectArea);

            // Selection runs on pointer press, not on a click. Its parameter is the window's
            // DataContext, not the row item.
            var selectBehavior = new ExecuteCommandOnPointerPressedBehavior();
            selectBehavior.Bind(ExecuteCommandBehaviorBase.CommandProperty, new Binding("SelectCommand"));
            selectBehavior.Bind(ExecuteCommandBehaviorBase.CommandParameterProperty, ClientWindowContext());
            Interaction.GetBehaviors(selectArea).Add(selectBehavior);

            var content = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star))
                },
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            selectArea.Child = content;

            var colorDot = new Border
            {
                VerticalAlignment = VerticalAlignment.Center,
                Height = 15,
                Width = 15
            };
            // Column 0 of content is Auto, so it is as wide as the 15-pixel dot plus its margin.
            // The name takes the remaining star-sized space.
            Grid.SetColumn(colorDot, 0);
            content.Children.Add(colorDot);
            ApplyResource(colorDot, Layoutable.MarginProperty, "GapComfortableLeft", services);
            ApplyResource(colorDot, Border.CornerRadiusProperty, "CornerRadiusCircle", services);
            colorDot.Bind(Border.BackgroundProperty, new Binding("Color"));

            var name = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            Grid.SetColumn(name, 1);
            content.Children.Add(name);
            name.Bind(TextBlock.TextProperty, new Binding("Name"));
            ApplyResource(name, Layoutable.MarginProperty, "GapDefaultLeft", services);
            name.Classes.Add("Body");

            var rowActions = new RowActions
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            // This column index refers to headerGrid, not content. Its Auto column keeps the
            // actions at their own width on the right, and the star column for the select area
            // fills the rest.
            Grid.SetColumn(rowActions, 1);
            headerGrid.Children.Add(rowActions);
            ApplyResource(rowActions, Layoutable.MarginProperty, "GapDefaultRight", services);

            var actions = new StackPanel();
            rowActions.Actions = actions;

            var editAction = new ToolbarAction();
            actions.Children.Add(editAction);
            ApplyResource(editAction, ToolbarAction.IconProperty, "EditIcon", services);
            editAction.Bind(ToolbarAction.CommandProperty, new Binding("EditCommand"));
            editAction.Bind(ToolbarAction.CommandParameterProperty, ClientWindowContext());
            // The localize extension's result may be a binding or a plain value, so it goes
            // through Apply rather than SetValue.
            Apply(editAction, ToolbarAction.TextProperty, new LanguageLocalizeExtension("Edit").ProvideValue(services));

            var deleteAction = new ToolbarAction();
            actions.Children.Add(deleteAction);
            ApplyResource(deleteAction, ToolbarAction.IconProperty, "DeleteUnfilledIcon", services);
            deleteAction.IsDestructive = true;
            deleteAction.Bind(ToolbarAction.CommandProperty, new Binding("DeleteCommand"));
            deleteAction.Bind(ToolbarAction.CommandParameterProperty, ClientWindowContext());
            Apply(deleteAction, ToolbarAction.TextProperty, new LanguageLocalizeExtension("Delete").ProvideValue(services));

            var separator = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Height = 1
            };
            // Row 1 is 1 pixel tall, which matches the separator's Height.
            Grid.SetRow(separator, 1);
            root.Children.Add(separator);
            ApplyResource(separator, Layoutable.MarginProperty, "GapTightX", services);
            // Unlike the static lookups, the dynamic resource is bound to the property, so the
            // brush follows later changes to that resource.
            separator.Bind(Border.BackgroundProperty, new DynamicResourceExtension("DefaultSepartorBrush").ProvideValue(services));
            ApplyResource(separator, Border.CornerRadiusProperty, "CornerRadiusControl", services);

            return root;
        }

        /// <summary>
        /// This only resolves if an element named AddClientWindow can be found from where the row
        /// is hosted. Otherwise all three command parameters stay unset.
        /// </summary>
        private static Binding ClientWindowContext()
        {
            return new Binding("DataContext") { ElementName = "AddClientWindow" };
        }

        private static void ApplyResource(AvaloniaObject target, AvaloniaProperty property, string key, IServiceProvider services)
        {
            // The static resource is looked up through the provider when the tree is built.
            // Whatever comes back goes to Apply, so a binding-valued result still gets bound.
            Apply(target, property, new StaticResourceExtension(key).ProvideValue(services));
        }

        private static void Apply(AvaloniaObject target, AvaloniaProperty property, object value)
        {
            // A binding must be attached with Bind so it is evaluated. Passing it to SetValue
            // would not evaluate it.
            if (value is IBinding binding)
                target.Bind(property, binding);
            else
                target.SetValue(property, value);
        }
    }
}
