/*
 * Builds, in code, the per-row actions cell of the transaction management tab: a three-dot toggle
 * button that opens a light-dismiss popup menu with Edit, Delete and Print entries.
 * BuildCashierActionsCell assembles the cell and ties the popup's open state to the toggle.
 * CreateMenuButton builds each entry, sending its click to a command on the enclosing
 * UserControl's DataContext with the row item as parameter. SetLocalizedText fills the labels
 * through the localization markup extension.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using cytaVex.apps.MVVM.Extensions;
using cytaVex.Modules.Cashier.ViewModels.Tabs;
using ReactiveUI;

namespace cytaVex.Modules.Cashier.Views.Tabs
{
    public partial class TransactionManagementTab : UserControl
    {
        public TransactionManagementTab()
        {
            // Loads the XAML half of this partial class before any code-built cells look up
            // resources through FindResource.
            InitializeComponent();
        }

        /// <summary>
        /// Each call returns a new, independent control tree, so every row gets its own toggle
        /// button and popup rather than sharing one instance.
        /// </summary>
        private Control BuildCashierActionsCell()
        {
            var root = new Grid();
            root.Classes.Add("IsClickAbleElement");

            // A private name scope per cell lets each cell register the same toggle name without
            // clashing with other rows or with the tab's own scope.
            var nameScope = new NameScope();
            NameScope.SetNameScope(root, nameScope);

            // Three-dot button that opens the row menu
            var dotsIcon = new Path
            {
                Data = this.FindResource("ThreeVerticalDotsIcon") as Geometry,
                Fill = new ImmutableSolidColorBrush(0xFF808080),
                Stretch = Stretch.Uniform
            };

            var dotsViewbox = new Viewbox
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Height = 16,
                Child = dotsIcon
            };
            dotsViewbox.Classes.Add("IsClickAbleElement");

            var toggleButton = new ToggleButton
            {
                Name = "ThreeDtoToggleButton",
                Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                IsChecked = false,
                HorizontalContentAlignment = HorizontalAlignment.Right,
                VerticalContentAlignment = VerticalAlignment.Stretch,
                Content = dotsViewbox
            };
            toggleButton.Classes.Add("IsClickAbleElement");
            nameScope.Register("ThreeDtoToggleButton", toggleButton);
            root.Children.Add(toggleButton);

            // Menu entries
            var menuPanel = new StackPanel
            {
                Spacing = 0,
                Margin = new Thickness(1)
            };
            // Edit and Delete hide once the row is removed, while Print stays visible. Delete and
            // Print get red hover and pressed text. Only Edit gets an explicit black icon fill.
            menuPanel.Children.Add(CreateMenuButton("EditCashierCommand", "EditIcon", "Edit",
                true, false, new ImmutableSolidColorBrush(0xFF000000), Stretch.Fill));
            menuPanel.Children.Add(CreateMenuButton("DeleteCashierCommand", "TrashBinIcon", "Delete",
                true, true, null, Stretch.Uniform));
            menuPanel.Children.Add(CreateMenuButton("PrintCashierCommand", "PrintIcon", "Print",
                false, true, null, Stretch.Uniform));

            var menuBorder = new Border
            {
                Background = new ImmutableSolidColorBrush(0xFFFDFDFE),
                BorderBrush = new ImmutableSolidColorBrush(0xFFE6E6E6),
                BorderThickness = new Thickness(1),
                BoxShadow = BoxShadows.Parse("0 0 10 1 #F9F9F9"),
                CornerRadius = new CornerRadius(10),
                Width = 150,
                Child = menuPanel
            };

            var popup = new Popup
            {
                Placement = PlacementMode.Left,
                IsLightDismissEnabled = true,
                Child = menuBorder
            };
            // Two-way binding keeps the toggle and popup in step: checking the toggle opens the
            // menu, and a light-dismiss click outside sets IsOpen to false, which unchecks the
            // toggle so the next click reopens it.
            popup.Bind(Popup.IsOpenProperty, new Binding("IsChecked")
            {
                Source = toggleButton,
                Mode = BindingMode.TwoWay
            });
            // A path-less binding with a Source yields the toggle itself, so the popup is placed
            // to the left of the three-dot button.
            popup.Bind(Popup.PlacementTargetProperty, new Binding
            {
                Source = toggleButton
            });
            root.Children.Add(popup);

            return root;
        }

        /// <summary>
        /// commandName is appended to "DataContext." to find the command. iconKey names a geometry
        /// resource. textKey is a localization key. The two flags choose visibility binding and
        /// red-text styling.
        /// </summary>
        private Button CreateMenuButton(string commandName, string iconKey, string textKey,
            bool hideWhenRemoved, bool hasRedText, IBrush iconFill, Stretch iconStretch)
        {
            var button = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Height = 40
            };

            if (hideWhenRemoved)
            {
                // The "!" prefix negates the row's IsRemoved value, so the entry shows only while
                // IsRemoved is false.
                button.Bind(Visual.IsVisibleProperty, new Binding("!IsRemoved"));
            }

            button.Classes.Add("HasLightHoverAndPressedBackground");
            if (hasRedText)
            {
                button.Classes.Add("RedTextOnHoverAndPressed");
            }

            // The button's own DataContext is the row item, but the commands live higher up. The
            // binding therefore walks to the nearest UserControl ancestor and reads, for example,
            // DataContext.EditCashierCommand from it.
            button.Bind(Button.CommandProperty, new Binding("DataContext." + commandName)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                }
            });
            // The "." path passes the row item itself to the command as its parameter.
            button.Bind(Button.CommandParameterProperty, new Binding("."));

            var content = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                Margin = new Thickness(5, 0, 0, 0)
            };

            var icon = new Path
            {
                Data = this.FindResource(iconKey) as Geometry,
                Stretch = iconStretch
            };
            // With a null brush, no local Fill is set, leaving the icon's colour to whatever
            // styles apply.
            if (iconFill != null)
            {
                icon.Fill = iconFill;
            }

            var iconViewbox = new Viewbox
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Width = 11,
                Margin = new Thickness(0, 0, 4, 0),
                Child = icon
            };
            Grid.SetColumn(iconViewbox, 0);
            content.Children.Add(iconViewbox);

            var text = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                TextAlignment = TextAlignment.Left,
                FontSize = 14,
                FontWeight = FontWeight.Medium,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(text, 1);
            SetLocalizedText(text, textKey);
            content.Children.Add(text);

            button.Content = content;
            return button;
        }

        private static void SetLocalizedText(TextBlock textBlock, string key)
        {
            // The extension is evaluated without a service provider. Its result is either a
            // binding, which keeps the text following language changes, or a plain value.
            var value = new LanguageLocalizeExtension(key).ProvideValue(null!);
            if (value is IBinding binding)
            {
                textBlock.Bind(TextBlock.TextProperty, binding);
            }
            else
            {
                // If the value is neither a binding nor a string, the text ends up null.
                textBlock.Text = value as string;
            }
        }
    }
}
