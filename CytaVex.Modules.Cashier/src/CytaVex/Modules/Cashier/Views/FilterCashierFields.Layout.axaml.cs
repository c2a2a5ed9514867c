/*
 * Builds the cashier filter panel's visual tree in code instead of markup. The panel is a vertical
 * stack of labelled sections for start and end dates, project, cashier type, bank account,
 * property lot, entity type, client, supplier, transaction type and cashier name. Every control
 * binds by string path to the DataContext, so the view model must expose each named property and
 * command. Fixed values come from application resources or the localization extension through
 * three small helpers. The four search selectors are toggle buttons whose checked state drives a
 * popup with a search box and a result list, and each toggle is registered in one shared name
 * scope that is attached and completed after the tree is built.
 */
using System.Reactive;
using System.Reactive.Disposables;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Cashiers;
using ReactiveUI;
using IconPath = Avalonia.Controls.Shapes.Path;
using Shape = Avalonia.Controls.Shapes.Shape;

namespace CytaVex.Modules.Cashier.Views;

public partial class FilterCashierFields : UserControl, IScreen
{
    /// <summary>
    /// Delegates to BuildContent.
    /// </summary>
    private void InitializeComponent()
    {
        BuildContent();
    }

    private void BuildContent()
    {
        // All four search selectors register their toggle here, so toggle names must be unique
        // across them.
        var nameScope = new NameScope();

        var root = new StackPanel { HorizontalAlignment = HorizontalAlignment.Stretch };
        // The resource is read once and copied in; if the key is missing, the stack keeps its
        // default spacing.
        SetStaticResource(root, StackPanel.SpacingProperty, "GapComfortable");

        root.Children.Add(CreateDateSection("StartDate", "CashierFilterLocal.StartDate"));
        root.Children.Add(CreateDateSection("EndDate", "CashierFilterLocal.EndDate"));

        var projectSection = CreateSection("Project");
        projectSection.Children.Add(CreateSearchSelector(
            nameScope,
            "ProjectToggleButton",
            "IsProjectsPopupOpen",
            "SelectAProject",
            "IsThereSelectedProject",
            "SelectedProject.Name",
            "UnselectProjectCommand",
            "IsProjectSearching",
            "SearchProjectText",
            "SearchedProjects"));
        root.Children.Add(projectSection);

        var typeSection = CreateSection("Type");
        typeSection.Children.Add(CreateEnumComboBox("CashierTypes", "CashierFilterLocal.CashierType"));
        root.Children.Add(typeSection);

        var bankAccountSection = CreateSection("BankAccount");
        // The double negation turns Count into a bool, so the section shows only when the list has
        // items: Count 0 gives false and hides it, Count 3 gives true.
        bankAccountSection.Bind(Visual.IsVisibleProperty, new Binding("!!BankAccounts.Count"));
        var bankAccountComboBox = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        bankAccountComboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("BankAccounts"));
        // TwoWay, so picking an account writes SelectedBankAccount back to the view model.
        bankAccountComboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedBankAccount") { Mode = BindingMode.TwoWay });
        bankAccountSection.Children.Add(bankAccountComboBox);
        root.Children.Add(bankAccountSection);

        var unitSection = CreateSection("PropertyLot");
        // Same Count-to-bool pattern as the bank account section, applied to Units.
        unitSection.Bind(Visual.IsVisibleProperty, new Binding("!!Units.Count"));
        var unitPicker = new EntityPicker { DisplayMemberPath = "Label" };
        unitPicker.Bind(EntityPicker.ItemsSourceProperty, new Binding("Units"));
        SetLocalizedValue(unitPicker, EntityPicker.WatermarkProperty, "SearchHere");
        // TwoWay, so a unit picked in the EntityPicker reaches SelectedUnit.
        unitPicker.Bind(EntityPicker.SelectedItemProperty, new Binding("SelectedUnit") { Mode = BindingMode.TwoWay });
        unitSection.Children.Add(unitPicker);
        root.Children.Add(unitSection);

        var entitySection = CreateSection("Entity");
        entitySection.Children.Add(CreateEnumComboBox("CashierEntityTypes", "CashierFilterLocal.EntityType"));
        root.Children.Add(entitySection);

        var clientSection = CreateSection("Client");
        // Visibility follows CashierFilterLocal.EntityType compared against Client by the
        // EqualityConverter resource; the supplier section below does the same with Supplier.
        clientSection.Bind(Visual.IsVisibleProperty, CreateEntityTypeVisibilityBinding(CashierEntityType.Client));
        clientSection.Children.Add(CreateSearchSelector(
            nameScope,
            "ClientToggleButton",
            "IsClientsPopupOpen",
            "SelectAClient",
            "IsThereSelectedClient",
            "SelectedClient.FullName",
            "UnselectClientCommand",
            "IsClientSearching",
            "SearchClientText",
            "SearchedClients"));
        root.Children.Add(clientSection);

        var supplierSection = CreateSection("Suppliers");
        supplierSection.Bind(Visual.IsVisibleProperty, CreateEntityTypeVisibilityBinding(CashierEntityType.Supplier));
        supplierSection.Children.Add(CreateSearchSelector(
            nameScope,
            "SupplierToggleButton",
            "IsSuppliersPopupOpen",
            "SelectASupplier",
            "IsThereSelectedSupplier",
            "SelectedSupplier.CompanyName",
            "UnselectSupplierCommand",
            "IsSupplierSearching",
            "SearchSupplierText",
            "SearchedSuppliers"));
        root.Children.Add(supplierSection);

        var transactionTypeSection = CreateSection("TransactionType");
        transactionTypeSection.Children.Add(CreateEnumComboBox("TransactionTypes", "CashierFilterLocal.TransactionType"));
        root.Children.Add(transactionTypeSection);

        var cashierNameSection = CreateSection("CashierName");
        cashierNameSection.Children.Add(CreateSearchSelector(
            nameScope,
            "CashierNameToggleButton",
            "IsCashierNamesPopupOpen",
            "SelectACashierName",
            "IsThereSelectedCashierName",
            "SelectedCashierName.Name",
            "UnselectCashierNameCommand",
            "IsCashierNameSearching",
            "SearchCashierNameText",
            "SearchedCashierNames"));
        root.Children.Add(cashierNameSection);

        // The whole tree becomes the control's content before the name scope is attached.
        Content = root;

        // Attaching the scope lets names such as "ProjectToggleButton" be looked up from this
        // control; Complete is called only after every toggle has been registered.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Each section is a tightly spaced stack whose first child is a localized label styled
    /// PopupSectionLabel; callers append their input control after it.
    /// </summary>
    private static StackPanel CreateSection(string labelKey)
    {
        var section = new StackPanel();
        SetStaticResource(section, StackPanel.SpacingProperty, "GapTight");

        var label = new TextBlock();
        SetLocalizedValue(label, TextBlock.TextProperty, labelKey);
        label.Classes.Add("PopupSectionLabel");
        section.Children.Add(label);

        return section;
    }

    private static StackPanel CreateDateSection(string labelKey, string datePath)
    {
        var section = CreateSection(labelKey);

        var datePicker = new MinimalDatePicker { HorizontalAlignment = HorizontalAlignment.Stretch };
        // TwoWay, so the chosen date is written back to the filter path passed in, such as
        // CashierFilterLocal.StartDate.
        datePicker.Bind(MinimalDatePicker.SelectedDateProperty, new Binding(datePath) { Mode = BindingMode.TwoWay });
        section.Children.Add(datePicker);

        return section;
    }

    /// <summary>
    /// Shared by the cashier type, entity type and transaction type sections: the items come from
    /// itemsPath and the selection binds to selectedItemPath.
    /// </summary>
    private static ComboBox CreateEnumComboBox(string itemsPath, string selectedItemPath)
    {
        var comboBox = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        comboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
        // SelectedIndex 0 is set before the SelectedItem binding is attached; that binding keeps
        // its default mode, unlike the explicit TwoWay bindings elsewhere.
        comboBox.SelectedIndex = 0;
        comboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(selectedItemPath));
        comboBox.VerticalAlignment = VerticalAlignment.Center;
        return comboBox;
    }

    /// <summary>
    /// The converter is resolved at call time; the "as" cast leaves it null if the resource is
    /// absent or is not an IValueConverter.
    /// </summary>
    private static Binding CreateEntityTypeVisibilityBinding(CashierEntityType entityType)
    {
        return new Binding("CashierFilterLocal.EntityType")
        {
            Converter = FindStaticResource("EqualityConverter") as IValueConverter,
            ConverterParameter = entityType
        };
    }

    /// <summary>
    /// Apart from toggleName and placeholderKey (a localization key), every string is a binding
    /// path on the view model. The result is one grid cell that stacks the toggle, the deselect
    /// button and the popup.
    /// </summary>
    private static Grid CreateSearchSelector(
        INameScope nameScope,
        string toggleName,
        string isOpenPath,
        string placeholderKey,
        string hasSelectionPath,
        string selectedTextPath,
        string unselectCommandPath,
        string isSearchingPath,
        string searchTextPath,
        string itemsPath)
    {
        var toggle = new ToggleButton
        {
            Name = toggleName,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(0),
            Height = 34
        };
        // Registered under the same name it carries, so it can be found through the view's name
        // scope.
        nameScope.Register(toggleName, toggle);
        toggle.Classes.Add("NotionSelect");
        toggle.Classes.Add("HasLightDarkHoverWithNoScale");
        SetStaticResource(toggle, TemplatedControl.PaddingProperty, "PaddingNotionSelect");
        toggle.Bind(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("BlackCloseToBlueBrush"));
        // TwoWay, so the view model can open or close the popup and a click on the toggle updates
        // the view model flag.
        toggle.Bind(ToggleButton.IsCheckedProperty, new Binding(isOpenPath) { Mode = BindingMode.TwoWay });

        var placeholder = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Opacity = 0.75 };
        placeholder.Classes.Add("Body");
        SetLocalizedValue(placeholder, TextBlock.TextProperty, placeholderKey);
        // The "!" prefix negates the flag: the placeholder shows when there is no selection, while
        // the selected text and the deselect button show when there is one, so exactly one of the
        // two text blocks is visible.
        placeholder.Bind(Visual.IsVisibleProperty, new Binding("!" + hasSelectionPath));

        var selectedText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        selectedText.Classes.Add("Body");
        selectedText.Bind(TextBlock.TextProperty, new Binding(selectedTextPath));
        selectedText.Bind(Visual.IsVisibleProperty, new Binding(hasSelectionPath));

        var toggleContent = new Grid();
        toggleContent.Children.Add(placeholder);
        toggleContent.Children.Add(selectedText);
        toggle.Content = toggleContent;

        var closePath = new IconPath { Stretch = Stretch.Uniform };
        SetStaticResource(closePath, IconPath.DataProperty, "CloseIcon");
        closePath.Bind(Shape.FillProperty, new DynamicResourceExtension("BlackVeryCloseToBlueBrush"));

        // The Viewbox scales the close icon to 6 pixels high.
        var closeIcon = new Viewbox { Height = 6, Child = closePath };
        SetStaticResource(closeIcon, Layoutable.MarginProperty, "GapTightAll");

        var closeBorder = new Border { Child = closeIcon };
        SetStaticResource(closeBorder, Border.BorderThicknessProperty, "BorderThin");
        SetStaticResource(closeBorder, Border.CornerRadiusProperty, "CornerRadiusCircle");
        closeBorder.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BlackBorderBrush"));

        // Right alignment in the same grid cell as the toggle places this button over the toggle's
        // right end.
        var deselectButton = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            Content = closeBorder
        };
        SetLocalizedValue(deselectButton, ToolTip.TipProperty, "Deselect");
        deselectButton.Bind(Visual.IsVisibleProperty, new Binding(hasSelectionPath));
        SetStaticResource(deselectButton, Layoutable.MarginProperty, "GapDefaultRight");
        // Clicking runs the view model's unselect command named by unselectCommandPath.
        deselectButton.Bind(Button.CommandProperty, new Binding(unselectCommandPath));

        var searchPath = new IconPath { Stretch = Stretch.Uniform };
        SetStaticResource(searchPath, IconPath.DataProperty, "SearchIcon");
        searchPath.Bind(Shape.FillProperty, new DynamicResourceExtension("GrayForegroundBrush2"));

        // The search icon and the loading indicator share the header cell with the text box;
        // ZIndex 100 draws them on top of it, at the left and right edges.
        var searchIcon = new Viewbox
        {
            Height = 16,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            ZIndex = 100,
            Child = searchPath
        };
        SetStaticResource(searchIcon, Layoutable.MarginProperty, "GapComfortableLeft");

        var loadingIndicator = new Viewbox
        {
            Height = 15,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            ZIndex = 100
        };
        // The spinner appears only while the view model reports that a search is running.
        loadingIndicator.Bind(Visual.IsVisibleProperty, new Binding(isSearchingPath));
        loadingIndicator.Classes.Add("CircularRotateLoading");
        SetStaticResource(loadingIndicator, Layoutable.MarginProperty, "GapComfortableRight");

        var searchBox = new TextBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        // This binding relies on TextBox.Text binding two-way by default, so typed text reaches
        // the view model's search property.
        searchBox.Bind(TextBox.TextProperty, new Binding(searchTextPath));
        searchBox.Classes.Add("HasIconOnLeftAndRight");
        SetLocalizedValue(searchBox, TextBox.WatermarkProperty, "SearchHere");

        var searchHeader = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(4, 4, 4, 8)
        };
        // Row 0 of the popup grid holds the search header.
        Grid.SetRow(searchHeader, 0);
        searchHeader.Children.Add(searchIcon);
        searchHeader.Children.Add(loadingIndicator);
        searchHeader.Children.Add(searchBox);

        var results = new ItemsControl { HorizontalAlignment = HorizontalAlignment.Stretch };
        // The results list shows whatever collection the view model exposes at itemsPath; only
        // vertical scrolling is allowed.
        results.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));

        var resultsScroller = new ScrollViewer
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = results
        };
        Grid.SetRow(resultsScroller, 1);
        resultsScroller.Classes.Add("SmallBar");
        SetStaticResource(resultsScroller, Layoutable.MarginProperty, "GapGroupBottom");

        // "Auto,*" sizes the header row to its content and gives the rest to the list, so with the
        // border capped at 385 a long result list scrolls instead of growing the popup.
        var popupContent = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        SetStaticResource(popupContent, Layoutable.MarginProperty, "GapTightY");
        popupContent.Children.Add(searchHeader);
        popupContent.Children.Add(resultsScroller);

        var popupBorder = new Border { MaxHeight = 385, Child = popupContent };
        popupBorder.Classes.Add("PopupBorder");
        // The popup width follows the toggle's rendered width by binding to the toggle's
        // Bounds.Width.
        popupBorder.Bind(Layoutable.WidthProperty, new Binding("Bounds.Width") { Source = toggle });

        // Light dismiss closes the popup when the user clicks outside it.
        var popup = new Popup
        {
            Placement = PlacementMode.TopEdgeAlignedLeft,
            IsLightDismissEnabled = true,
            PlacementTarget = toggle,
            Child = popupBorder
        };
        // The popup and the toggle are linked two-way, and the toggle is linked two-way to the
        // view model. A light dismiss therefore sets IsOpen false, which unchecks the toggle,
        // which clears the view model flag.
        popup.Bind(Popup.IsOpenProperty, new Binding("IsChecked") { Source = toggle, Mode = BindingMode.TwoWay });

        var selector = new Grid();
        selector.Children.Add(toggle);
        selector.Children.Add(deselectButton);
        selector.Children.Add(popup);
        return selector;
    }

    /// <summary>
    /// Returns null when no Application exists or the key is not found.
    /// </summary>
    private static object? FindStaticResource(string key)
    {
        return Application.Current is { } application && application.TryFindResource(key, out var value)
            ? value
            : null;
    }

    /// <summary>
    /// Does nothing when the key is missing, leaving the property at its current value; a found
    /// value is set once, not tracked.
    /// </summary>
    private static void SetStaticResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        if (Application.Current is { } application && application.TryFindResource(key, out var value))
        {
            target.SetValue(property, value);
        }
    }

    /// <summary>
    /// ProvideValue is called with a null service provider. A binding result is attached so later
    /// updates from it apply; any other result is set once as a plain value.
    /// </summary>
    private static void SetLocalizedValue(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        var value = new LanguageLocalizeExtension(key).ProvideValue(null!);
        if (value is IBinding binding)
        {
            target.Bind(property, binding);
        }
        else
        {
            target.SetValue(property, value);
        }
    }
}
