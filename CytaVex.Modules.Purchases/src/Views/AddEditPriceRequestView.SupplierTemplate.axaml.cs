/*
 * Builds, in code, the visual tree for one supplier card in the price-request editor. The card has
 * a header row with the name, the total, a received checkbox, a delay spinner and a remove button,
 * followed by a list of price rows and a notes box. Plain bindings resolve against the card's own
 * data context. ViewModelBinding reaches up to the enclosing UserControl's DataContext for IsOpen
 * and RemoveSupplierCommand. FindStaticResource and Localize supply application resources and
 * localized text.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CytaVex.Apps.MVVM.Extensions;
using Avalonia.ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CytaVex.Modules.Purchases.ViewModels;

namespace CytaVex.Modules.Purchases.Views
{
    public partial class AddEditPriceRequestView : ReactiveUserControl<AddEditPriceRequestViewModel>
    {
        /// <summary>
        /// Creates a new control tree on every call, so it can serve as a per-item template; cards
        /// share nothing except application resources.
        /// </summary>
        private static Control BuildSupplierTemplate()
        {
            var card = new Border();
            card.Classes.Add("CardBorder");
            card.SetValue(Decorator.PaddingProperty, FindStaticResource("PaddingControl"));
            card.SetValue(Layoutable.MarginProperty, FindStaticResource("GapTightBottom"));

            var content = new StackPanel();
            content.SetValue(StackPanel.SpacingProperty, FindStaticResource("GapTight"));
            card.Child = content;

            // Column 0 takes the remaining width for name and total, 1 holds the checkbox, 2 and 4
            // are fixed 8-pixel gaps, 3 is the 110-pixel spinner and 5 the remove button.
            var header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto,8,110,8,Auto")
            };
            content.Children.Add(header);

            var supplierInfo = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(supplierInfo, 0);
            supplierInfo.SetValue(StackPanel.SpacingProperty, FindStaticResource("GapDefault"));
            header.Children.Add(supplierInfo);

            var supplierName = new TextBlock();
            supplierName.Classes.Add("BodyStrong");
            supplierName.Bind(TextBlock.TextProperty, new Binding("SupplierName"));
            supplierInfo.Children.Add(supplierName);

            var total = new TextBlock();
            total.Classes.Add("Meta");
            total.Bind(TextBlock.TextProperty, new Binding("TotalText"));
            supplierInfo.Children.Add(total);

            var received = new CheckBox();
            Grid.SetColumn(received, 1);
            // TwoWay writes the toggle back to the item, while enablement follows the view model's
            // IsOpen rather than the item, so all cards lock together.
            received.Bind(ToggleButton.IsCheckedProperty, new Binding("IsReceived", BindingMode.TwoWay));
            Localize(received, ContentControl.ContentProperty, "OfferReceived");
            received.Bind(InputElement.IsEnabledProperty, ViewModelBinding("IsOpen"));
            header.Children.Add(received);

            // Steps by 5 with a floor of 0 and no upper bound; the "0" format shows whole numbers
            // only.
            var delayDays = new NumericUpDown
            {
                Minimum = 0,
                Increment = 5,
                FormatString = "0"
            };
            Grid.SetColumn(delayDays, 3);
            delayDays.Bind(NumericUpDown.ValueProperty, new Binding("DelayDays", BindingMode.TwoWay));
            Localize(delayDays, ToolTip.TipProperty, "OfferDelayDays");
            delayDays.Bind(InputElement.IsEnabledProperty, ViewModelBinding("IsOpen"));
            header.Children.Add(delayDays);

            var remove = new Button();
            Grid.SetColumn(remove, 5);
            remove.Classes.Add("Ghost");
            remove.SetValue(TemplatedControl.PaddingProperty, FindStaticResource("PaddingTight"));
            // Hidden rather than disabled when IsOpen is false, unlike the other inputs.
            remove.Bind(Visual.IsVisibleProperty, ViewModelBinding("IsOpen"));
            remove.Bind(Button.CommandProperty, ViewModelBinding("RemoveSupplierCommand"));
            // An empty Binding passes the card's own data context as the parameter, so the command
            // receives the item it should remove.
            remove.Bind(Button.CommandParameterProperty, new Binding());
            Localize(remove, ToolTip.TipProperty, "Remove");
            header.Children.Add(remove);

            var icon = new Avalonia.Controls.Shapes.Path { Stretch = Stretch.Uniform };
            icon.SetValue(Avalonia.Controls.Shapes.Path.DataProperty, FindStaticResource("CloseIcon"));
            // A resource observable keeps the fill in step with resource changes; the lookup
            // starts at the icon, so it resolves once the icon is in the tree.
            icon.Bind(Shape.FillProperty, icon.GetResourceObservable("GrayForegroundBrush"));
            remove.Content = new Viewbox
            {
                Width = 10,
                Height = 10,
                Child = icon
            };

            // Each OfferPriceEditor item gets a row from BuildPriceTemplate; the lambda ignores
            // the item and the row relies on its inherited data context.
            var prices = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<OfferPriceEditor>((_, _) => BuildPriceTemplate())
            };
            prices.Bind(ItemsControl.ItemsSourceProperty, new Binding("Prices"));
            content.Children.Add(prices);

            var notes = new TextBox();
            notes.Bind(TextBox.TextProperty, new Binding("Notes", BindingMode.TwoWay));
            Localize(notes, TextBox.WatermarkProperty, "Notes");
            notes.Bind(InputElement.IsEnabledProperty, ViewModelBinding("IsOpen"));
            content.Children.Add(notes);

            return card;
        }

        /// <summary>
        /// Searches application-level resources only, not the control's own, and yields null when
        /// there is no current Application.
        /// </summary>
        private static object? FindStaticResource(string key) =>
            Application.Current?.FindResource(key);

        /// <summary>
        /// Walks up from the target to the nearest UserControl and reads its DataContext, so
        /// "IsOpen" becomes the path "DataContext.IsOpen".
        /// </summary>
        private static Binding ViewModelBinding(string path) =>
            new Binding("DataContext." + path)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                }
            };

        private static void Localize(AvaloniaObject target, AvaloniaProperty property, string key)
        {
            // ProvideValue gets no service provider; a returned binding stays live on the
            // property, while any other result is set once as a fixed value.
            var value = new LanguageLocalizeExtension(key).ProvideValue(null!);
            if (value is IBinding binding)
                target.Bind(property, binding);
            else
                target.SetValue(property, value);
        }
    }
}
