/*
 * Builds, in code, the row controls used inside the cashier filter popups: supplier and
 * cashier-name rows, a localized text block and an empty panel. Both selectable rows share one
 * layout, a clickable cell above a thin separator, and differ only in the command they run and the
 * property shown as text. A click runs a command taken from the data context of the enclosing
 * Popup and passes the row's own data context as the parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using Avalonia.Xaml.Interactions.Custom;
using Avalonia.Xaml.Interactivity;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Cashier.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Cashier.Views;

public partial class FilterCashierFields : UserControl, IScreen
{
    private partial class RowTemplates
    {
        public static object BuildSupplierRow(IServiceProvider serviceProvider)
        {
            return BuildSelectableRow("SelectSupplierCommand", "CompanyName");
        }

        public static object BuildLocalizedText(IServiceProvider serviceProvider)
        {
            var textBlock = new TextBlock();
            // The empty Binding refers to the data context itself. ProvideValue may return a
            // binding, which is attached to Text; any other result is used as a string, and
            // becomes null if it is not one.
            var text = new LanguageLocalizeExtension(new Binding()).ProvideValue(serviceProvider);
            if (text is IBinding binding)
            {
                textBlock.Bind(TextBlock.TextProperty, binding);
            }
            else
            {
                textBlock.Text = text as string;
            }

            return textBlock;
        }

        public static object BuildEmptyPanel(IServiceProvider serviceProvider)
        {
            return new StackPanel();
        }

        public static object BuildCashierNameRow(IServiceProvider serviceProvider)
        {
            return BuildSelectableRow("SelectCashierNameCommand", "Name");
        }

        private static Grid BuildSelectableRow(string commandName, string textPath)
        {
            var grid = new Grid
            {
                RowDefinitions = new RowDefinitions("45,1")
            };

            var item = new Border
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            Grid.SetRow(item, 0);
            item.Classes.Add("HasBluePointerOver");

            var behavior = new ExecuteCommandOnPointerPressedBehavior();
            // The command is read from the DataContext of the nearest ancestor Popup, cast to
            // FilterCashierViewModel. The row therefore only works inside a Popup whose data
            // context is that view model; for example, commandName "SelectSupplierCommand" binds
            // that property.
            behavior.Bind(
                ExecuteCommandBehaviorBase.CommandProperty,
                new Binding("$parent[Popup].((viewModels:FilterCashierViewModel)DataContext)." + commandName)
                {
                    TypeResolver = ResolveType
                });
            // An empty Binding passes the row's data context, the clicked item, as the command
            // parameter.
            behavior.Bind(ExecuteCommandBehaviorBase.CommandParameterProperty, new Binding());
            Interaction.GetBehaviors(item).Add(behavior);

            var text = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            text.Bind(TextBlock.TextProperty, new Binding(textPath));
            // Resource observables keep the margin and brushes in step if the resources change.
            text.Bind(Layoutable.MarginProperty, text.GetResourceObservable("GapDefaultLeft"));
            text.Classes.Add("Body");
            item.Child = text;
            grid.Children.Add(item);

            var separator = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Height = 1d
            };
            Grid.SetRow(separator, 1);
            separator.Bind(Layoutable.MarginProperty, separator.GetResourceObservable("GapTightX"));
            separator.Bind(Border.BackgroundProperty, separator.GetResourceObservable("DefaultSepartorBrush"));
            separator.Bind(Border.CornerRadiusProperty, separator.GetResourceObservable("CornerRadiusControl"));
            grid.Children.Add(separator);

            return grid;
        }

        /// <summary>
        /// Maps the view-model name to its type and every other name to Popup; the binding path
        /// names only these two types.
        /// </summary>
        private static Type ResolveType(string? xmlNamespace, string name)
        {
            return name == nameof(FilterCashierViewModel) ? typeof(FilterCashierViewModel) : typeof(Popup);
        }
    }
}
