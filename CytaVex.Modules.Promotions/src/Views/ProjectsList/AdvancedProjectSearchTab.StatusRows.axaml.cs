/*
 * Builds, in code, the visual tree for each row of a selectable dropdown-style list. Each row is a
 * grid that holds a clickable item above a thin separator. The item border switches style classes
 * from the bound item's IsSelected value and runs its SelectCommand when pressed. Status rows pass
 * Status through localization, while name rows show Name as it is. Resource keys are looked up
 * through the service provider each builder receives.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Xaml.Interactions.Custom;
using Avalonia.Xaml.Interactivity;
using CytaVex.Apps.MVVM.Extensions;

namespace CytaVex.Modules.Promotions.Views.ProjectsList
{
    public partial class AdvancedProjectSearchTab : Avalonia.Controls.UserControl
    {
        private partial class SelectableRowTemplates
        {
            /// <summary>
            /// IsSelected, SelectCommand and Status are binding paths, so they resolve against
            /// whatever data context the row gets at runtime.
            /// </summary>
            public static object BuildStatusRow(System.IServiceProvider serviceProvider)
            {
                // Row 0 holds the 36-pixel item and row 1 holds the 1-pixel separator, so each row
                // is 37 pixels tall.
                var grid = new Grid
                {
                    RowDefinitions = new RowDefinitions
                    {
                        new RowDefinition(new GridLength(36d, GridUnitType.Pixel)),
                        new RowDefinition(new GridLength(1d, GridUnitType.Pixel))
                    }
                };

                var itemBorder = new Border
                {
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                grid.Children.Add(itemBorder);
                Grid.SetRow(itemBorder, 0);
                // The "!" path negates IsSelected, so exactly one of the two classes is on the
                // border at any time and styles can target either state.
                itemBorder.BindClass("IsSelectedFromCombobox", new Binding("IsSelected"), null);
                itemBorder.BindClass("IsNotSelectedFromCombobox", new Binding("!IsSelected"), null);

                // Pressing the border executes the bound SelectCommand. The behavior is added
                // through the Interaction collection because no XAML attaches it here.
                var selectBehavior = new ExecuteCommandOnPointerPressedBehavior();
                selectBehavior.Bind(ExecuteCommandBehaviorBase.CommandProperty, new Binding("SelectCommand"));
                Interaction.GetBehaviors(itemBorder).Add(selectBehavior);

                var statusText = new TextBlock();
                itemBorder.Child = statusText;
                statusText.Classes.Add("Field");
                statusText.Classes.Add("ComboboxText");
                // The localize extension may return a binding, which keeps the text following
                // Status, or a plain value. Both cases are handled below, and a null result leaves
                // Text null.
                object localizedStatus = new LanguageLocalizeExtension(new Binding("Status")).ProvideValue(serviceProvider);
                if (localizedStatus is IBinding statusBinding)
                {
                    statusText.Bind(TextBlock.TextProperty, statusBinding);
                }
                else
                {
                    statusText.Text = localizedStatus?.ToString();
                }
                // The margin is read from the resource once, here, and does not follow later
                // changes to that resource, unlike the separator background.
                SetStaticResource(serviceProvider, statusText, Layoutable.MarginProperty, "GapComfortableLeft");

                // BuildSeparator places the separator in grid row 1 itself.
                grid.Children.Add(BuildSeparator(serviceProvider));
                return grid;
            }

            /// <summary>
            /// Returns a new, empty StackPanel on each call, which stacks rows vertically without
            /// adding any spacing of its own.
            /// </summary>
            public static object BuildStatusRowsPanel(System.IServiceProvider serviceProvider)
            {
                return new StackPanel();
            }

            /// <summary>
            /// This is the same layout as BuildStatusRow, but the text binds directly to Name with no
            /// localization. Changes to the row layout should be made in both builders.
            /// </summary>
            public static object BuildNameRow(System.IServiceProvider serviceProvider)
            {
                var grid = new Grid
                {
                    RowDefinitions = new RowDefinitions
                    {
                        new RowDefinition(new GridLength(36d, GridUnitType.Pixel)),
                        new RowDefinition(new GridLength(1d, GridUnitType.Pixel))
                    }
                };

                var itemBorder = new Border
                {
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                grid.Children.Add(itemBorder);
                Grid.SetRow(itemBorder, 0);
                itemBorder.BindClass("IsSelectedFromCombobox", new Binding("IsSelected"), null);
                itemBorder.BindClass("IsNotSelectedFromCombobox", new Binding("!IsSelected"), null);

                var selectBehavior = new ExecuteCommandOnPointerPressedBehavior();
                selectBehavior.Bind(ExecuteCommandBehaviorBase.CommandProperty, new Binding("SelectCommand"));
                Interaction.GetBehaviors(itemBorder).Add(selectBehavior);

                var nameText = new TextBlock();
                itemBorder.Child = nameText;
                nameText.Classes.Add("Field");
                nameText.Classes.Add("ComboboxText");
                // Name is bound directly, so the text follows changes to Name but no translation
                // is applied.
                nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
                SetStaticResource(serviceProvider, nameText, Layoutable.MarginProperty, "GapComfortableLeft");

                grid.Children.Add(BuildSeparator(serviceProvider));
                return grid;
            }

            /// <summary>
            /// Like the status panel builder, this returns a fresh, empty StackPanel on each call.
            /// </summary>
            public static object BuildNameRowsPanel(System.IServiceProvider serviceProvider)
            {
                return new StackPanel();
            }

            /// <summary>
            /// Builds the 1-pixel line that sits below the item in grid row 1.
            /// </summary>
            private static Border BuildSeparator(IServiceProvider serviceProvider)
            {
                var separator = new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                Grid.SetRow(separator, 1);
                SetStaticResource(serviceProvider, separator, Layoutable.MarginProperty, "GapTightX");
                // A dynamic resource is used so the brush follows resource changes, while the
                // margin and the corner radius are fixed when the row is built.
                separator.Bind(Border.BackgroundProperty, new DynamicResourceExtension("DefaultSepartorBrush"));
                // The height matches the 1-pixel grid row that holds the separator.
                separator.Height = 1d;
                SetStaticResource(serviceProvider, separator, Border.CornerRadiusProperty, "CornerRadiusControl");
                return separator;
            }

            /// <summary>
            /// Resolves the keyed resource through the given provider and assigns the result
            /// directly, once, with no link to later changes of that resource.
            /// </summary>
            private static void SetStaticResource(IServiceProvider serviceProvider, AvaloniaObject target, AvaloniaProperty property, string key)
            {
                object value = new StaticResourceExtension(key).ProvideValue(serviceProvider);
                target.SetValue(property, value);
            }
        }
    }
}
