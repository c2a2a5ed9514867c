/*
 * Static factories that produce the user editor's item templates, all built in code. Sex options
 * are shown through a converter on the bound item itself. Roles are stacked vertically, one
 * fixed-height row per role with a one-unit separator below it. Each role row exposes its
 * selection state as two opposite style classes, and a press runs the role's SelectCommand with
 * the editor's view model, which is found at press time. Margins, the corner radius and the
 * separator brush are applied by resource key through SetStaticResource and SetDynamicResource, so
 * the look follows the application's resource dictionaries.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Avalonia.LogicalTree;
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Modules.Settings.ViewModels.Tabs.User;

namespace CytaVex.Modules.Settings.Views.Tabs.UserTabs;

/// <summary>The item templates of the user editor's combo box and role picker.</summary>
public partial class UserAddEditView : ReactiveUserControl<UserAddEditViewModel>
{
    /// <summary>Each sex option shows its translated name.</summary>
    private static IDataTemplate CreateSexItemTemplate() =>
        new FuncDataTemplate<object>((_, _) =>
        {
            var text = new TextBlock();
            // A Binding with no path binds the item itself, and LocalizeConverter turns it into
            // the shown text.
            text.Bind(TextBlock.TextProperty, new Binding { Converter = new LocalizeConverter() });
            return text;
        });

    private static ITemplate<Panel> CreateRolesItemsPanel() =>
        new FuncTemplate<Panel>(() => new StackPanel { Orientation = Orientation.Vertical });

    /// <summary>
    /// One role row: a press toggles the role through its SelectCommand, which takes the editor's
    /// view model to recount the selection; a thin separator follows each row.
    /// </summary>
    private static IDataTemplate CreateRoleItemTemplate() =>
        new FuncDataTemplate<UserRoleModel>((_, _) =>
        {
            var name = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            name.Classes.Add("Body");
            // The margin comes from the named resource, not a literal, so it changes with the
            // resource dictionary.
            SetStaticResource(name, MarginProperty, "GapComfortableLeft");
            name.Bind(TextBlock.TextProperty, new Binding("RoleDto.Name"));

            var row = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Child = name
            };
            // The two classes are kept in step: one follows IsSelected and the other follows its
            // inverse through BooleanInverse. Every row therefore carries exactly one of them, and
            // styles can target either state.
            row.BindClass("IsSelected", new Binding("IsSelected"), null);
            row.BindClass("IsNotSelected", new Binding("IsSelected") { Converter = BooleanInverse }, null);
            row.PointerPressed += (_, _) =>
            {
                // The editor's view model is looked up when the press happens, by walking logical
                // ancestors. If the row is detached, or the ancestor's DataContext is not a
                // UserAddEditViewModel, the press does nothing.
                if (row.DataContext is UserRoleModel role &&
                    row.FindLogicalAncestorOfType<UserAddEditView>()?.DataContext is UserAddEditViewModel editor)
                {
                    // Execute returns an observable, and the command runs only once it is
                    // subscribed, so Subscribe is what actually performs the toggle.
                    role.SelectCommand.Execute(editor).Subscribe();
                }
            };
            Grid.SetRow(row, 0);

            var separator = new Border
            {
                Height = 1,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            Grid.SetRow(separator, 1);
            SetStaticResource(separator, MarginProperty, "GapTightX");
            SetStaticResource(separator, Border.CornerRadiusProperty, "CornerRadiusControl");
            // A dynamic resource keeps the separator brush following resource changes after the
            // row is built.
            SetDynamicResource(separator, Border.BackgroundProperty, "DefaultSepartorBrush");

            // Rows of 45 and 1 units: the role row has a fixed height, and the second row matches
            // the separator's Height of 1.
            return new Grid { RowDefinitions = new RowDefinitions("45,1"), Children = { row, separator } };
        });

    /// <summary>
    /// Stateless, so one instance is shared by every role row.
    /// </summary>
    private static readonly Avalonia.Data.Converters.FuncValueConverter<bool, bool> BooleanInverse = new(value => !value);
}
