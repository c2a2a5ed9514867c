/*
 * Builds the supplier-link form in code. Each labeled row comes from Field, and text inputs bind
 * two-way to the view model by property-name string, so renaming a view-model property breaks the
 * binding without a compile error. The status and payment-method pickers are toggle-plus-popup
 * pairs, and both use the status items panel. The error line is visible only while ErrorMessage is
 * non-empty. The title switches between the add and edit texts on IsEdit.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Enums;

namespace CytaVex.Apps.Module.Suppliers.Views;

/// <summary>
/// The supplier-link panel's tree: the supplier, date, amount, reference and description fields,
/// the status and payment-method pickers (their items from the other pieces), the supplier's
/// orders on the carrier, the error line, and Cancel / Save.
/// </summary>
public partial class AddEditSupplierProjectView
{
    /// <summary>
    /// The root is a fixed 480 wide. The form scrolls vertically only, with horizontal scrolling
    /// disabled, so fields wrap to that width, while the title and buttons stay in the Auto rows
    /// above and below.
    /// </summary>
    private void InitializeComponent()
    {
        var form = new StackPanel { Spacing = 8 };

        var suppliers = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch, ItemTemplate = NameItemTemplate };
        suppliers.Bind(ItemsControl.ItemsSourceProperty, new Binding("Suppliers"));
        suppliers.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedSupplier") { Mode = BindingMode.TwoWay });
        suppliers.Bind(IsEnabledProperty, new Binding("IsSupplierChangable"));
        form.Children.Add(Field("Supplier", suppliers));

        var date = new CalendarDatePicker { HorizontalAlignment = HorizontalAlignment.Stretch };
        date.Bind(CalendarDatePicker.SelectedDateProperty, new Binding("Date") { Mode = BindingMode.TwoWay });
        form.Children.Add(Field("Date", date));
        form.Children.Add(Field("Amount", Input("Amount")));
        form.Children.Add(Field("Reference", Input("Reference")));
        form.Children.Add(Field("Description", Input("Description")));

        form.Children.Add(Field("Status", Picker("Status", "IsStatusToggleOpen", "StatusTypes",
            CreateStatusItemsPanel(), CreateStatusItemTemplate())));
        form.Children.Add(Field("PaymentMethod", Picker("PaymentType", "IsPaymentTypeToggleOpen", "PaymentTypes",
            CreateStatusItemsPanel(), new FuncDataTemplate<PaymentType>((_, _) => BuildPaymentTypeButton()))));

        var orders = new ItemsControl { ItemsPanel = OrdersItemsPanel, ItemTemplate = OrderItemTemplate };
        orders.Bind(ItemsControl.ItemsSourceProperty, new Binding("Orders"));
        form.Children.Add(Field("PurchaseOrders", orders));

        var error = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        error.Classes.Add("Error");
        error.Bind(TextBlock.TextProperty, new Binding("ErrorMessage"));
        error.Bind(IsVisibleProperty, new Binding("ErrorMessage") { Converter = Avalonia.Data.Converters.StringConverters.IsNotNullOrEmpty });
        form.Children.Add(error);

        var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        title.Classes.Add("Title");
        title.Bind(TextBlock.TextProperty, new Binding("IsEdit")
        {
            Converter = new Avalonia.Data.Converters.FuncValueConverter<bool, string>(edit => LocalizeStringExtensions.Localize(edit ? "EditSupplier" : "AddSupplier"))
        });

        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
        buttons.Children.Add(Action("Cancel", "CloseCommand", null));
        buttons.Children.Add(Action("Save", "SaveCommand", "Primary"));

        var root = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto"), RowSpacing = 12, Width = 480 };
        root.Children.Add(title);
        var body = new ScrollViewer { Content = form, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled };
        Grid.SetRow(body, 1);
        root.Children.Add(body);
        Grid.SetRow(buttons, 2);
        root.Children.Add(buttons);

        var panel = new Border { Child = root, Padding = new Thickness(16) };
        panel.Classes.Add("PanelForm");
        panel[!Border.BackgroundProperty] = new DynamicResourceExtension("AppCardBrush");
        Content = panel;
    }

    /// <summary>
    /// The label takes a fixed 150-unit column and the input takes the rest.
    /// </summary>
    private static Control Field(string labelKey, Control input)
    {
        var label = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        // The extension is called with no service provider, and its result is bound as the label's
        // text for the given key.
        label.Bind(TextBlock.TextProperty, (IBinding)new LanguageLocalizeExtension(labelKey).ProvideValue(null!));
        var row = new Grid { ColumnDefinitions = new ColumnDefinitions("150,*") };
        row.Children.Add(label);
        // The column is set on the passed control itself, so an input placed through Field belongs
        // to that one row.
        Grid.SetColumn(input, 1);
        row.Children.Add(input);
        return row;
    }

    /// <summary>
    /// Two-way, so typing writes straight back to the named view-model property.
    /// </summary>
    private static TextBox Input(string path)
    {
        var box = new TextBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        box.Bind(TextBox.TextProperty, new Binding(path) { Mode = BindingMode.TwoWay });
        return box;
    }

    /// <summary>
    /// A toggle showing the chosen value and a popup listing the values; the items' buttons find
    /// their select command on the popup's DataContext.
    /// </summary>
    private static Control Picker(string valuePath, string openPath, string itemsPath, ITemplate<Panel?> itemsPanel, IDataTemplate itemTemplate)
    {
        var shown = new TextBlock();
        // The extension wraps a binding to the current value, so the toggle shows the localized
        // form of whatever value is chosen.
        shown.Bind(TextBlock.TextProperty, (IBinding)new LanguageLocalizeExtension(new Binding(valuePath)).ProvideValue(null!));
        var toggle = new ToggleButton { Content = shown };
        // The toggle and the popup both bind two-way to the same open flag. When a light dismiss
        // closes the popup, false is written back, which also unchecks the toggle.
        toggle.Bind(ToggleButton.IsCheckedProperty, new Binding(openPath) { Mode = BindingMode.TwoWay });

        var items = new ItemsControl { ItemsPanel = itemsPanel, ItemTemplate = itemTemplate };
        items.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
        var popup = new Popup
        {
            Placement = PlacementMode.BottomEdgeAlignedLeft,
            IsLightDismissEnabled = true,
            PlacementTarget = toggle,
            Child = new Border { Child = items, [!Border.BackgroundProperty] = new DynamicResourceExtension("AppCardBrush") }
        };
        popup.Bind(Popup.IsOpenProperty, new Binding(openPath) { Mode = BindingMode.TwoWay });

        var host = new Panel { HorizontalAlignment = HorizontalAlignment.Left };
        host.Children.Add(toggle);
        host.Children.Add(popup);
        return host;
    }

    /// <summary>
    /// The class name is optional: Save passes "Primary" and Cancel passes none.
    /// </summary>
    private static Button Action(string textKey, string commandPath, string? className)
    {
        var button = new Button();
        if (className != null) button.Classes.Add(className);
        button.Bind(ContentControl.ContentProperty, (IBinding)new LanguageLocalizeExtension(textKey).ProvideValue(null!));
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        return button;
    }
}
