/*
 * Builds the add-supplier page's whole control tree in code, with no XAML loading step. The result
 * is a header row with a title and a close button, a scrolling form, and a fixed Cancel/Save row.
 * The form has profile picture, company, contact, address, category, tax and social fields. Every
 * value and command comes from bindings against the view model's properties, and every caption
 * goes through LanguageLocalizeExtension. A private NameScope collects the named controls while
 * the tree is built, so the category popup can bind to its toggle by name. The scope is attached
 * to the page and completed only after the last control is added.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using Avalonia.Svg;
using Avalonia.Xaml.Interactivity;
using cytaVex.apps.Module.Suppliers.ViewModels;
using cytaVex.apps.MVVM.Behaviors;
using cytaVex.apps.MVVM.Controls;
using cytaVex.apps.MVVM.Extensions;

namespace cytaVex.apps.Module.Suppliers.Views;

public partial class AddSupplierPage : ReactiveUserControl<AddSupplierViewModel>
{
    /// <summary>
    /// Creates every child control of the page and wires its bindings. Controls are added in visual
    /// order, and later children of the same Grid cell draw above earlier ones. The freeze overlay
    /// and category flyout are added last to root row 1 so that they cover the form. Names are
    /// registered in nameScope as they are created. The scope is attached to the page only at the
    /// end, so the page has no name scope until this method finishes.
    /// </summary>
    private static void PopulateLayout(IServiceProvider serviceProvider, AddSupplierPage page)
    {
        // Holds the three registered names: the page, the close button and the category toggle.
        // The popup's ElementName binding resolves "GroupsToggleButton" through this scope.
        var nameScope = new NameScope();

        page.Width = 480;
        page.Name = "AddSupplierWindow";
        nameScope.Register("AddSupplierWindow", page);

        // Row 0 is sized to the header, and row 1 takes the remaining height for the form and the
        // overlays stacked on it.
        var rootGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        page.Content = rootGrid;

        // A fully transparent brush instead of no brush makes the empty header area respond to
        // pointer input. The same pattern is used on the other buttons and grids below.
        var headerGrid = new Grid
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFF),
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetRow(headerGrid, 0);
        rootGrid.Children.Add(headerGrid);

        var titleText = new TextBlock { FontSize = 20, Margin = new Thickness(10, 15, 0, 0) };
        Grid.SetColumn(titleText, 0);
        // The title key itself comes from the view model's PageName binding, so a different page
        // name shows a different localized title.
        SetLocalized(titleText, TextBlock.TextProperty,
            new LanguageLocalizeExtension(new Binding("PageName")).ProvideValue(serviceProvider));
        headerGrid.Children.Add(titleText);

        var closeButton = new Button
        {
            Name = "CloseButton",
            Background = new ImmutableSolidColorBrush(0x00FFFFFF),
            Height = 35,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Top,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(closeButton, 1);
        SetLocalized(closeButton, ToolTip.TipProperty, Localize(serviceProvider, "Close"));
        nameScope.Register("CloseButton", closeButton);
        closeButton.Classes.Add("Close");
        // ClosePageCommand is resolved against the page's DataContext, like every other path in
        // this method.
        closeButton.Bind(Button.CommandProperty, new Binding("ClosePageCommand"));
        // If CloseIcon is not found, FindStaticResource returns null and the Path has no geometry,
        // leaving an empty 35-pixel button.
        closeButton.Content = new Path
        {
            Data = FindStaticResource(page, "CloseIcon") as Geometry,
            Height = 12,
            Margin = new Thickness(6, 0, 6, 0),
            Stretch = Stretch.Uniform
        };
        headerGrid.Children.Add(closeButton);

        // Row 0 holds the scrolling form and row 1, sized to content, holds the action buttons so
        // they stay visible while the form scrolls.
        var bodyGrid = new Grid
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            RowDefinitions = new RowDefinitions("*,Auto"),
            Margin = new Thickness(18, 0, 18, 15)
        };
        Grid.SetRow(bodyGrid, 1);
        rootGrid.Children.Add(bodyGrid);

        // The -15 right margin pushes the scroll bar out past the body's 18-pixel padding. The
        // form panel's +15 right margin below keeps the fields clear of the bar.
        var formScrollViewer = new ScrollViewer
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Margin = new Thickness(0, 0, -15, 8)
        };
        Grid.SetRow(formScrollViewer, 0);
        // Overrides the ScrollBarSize resource for this scroll viewer's subtree only, setting it
        // to 9.
        formScrollViewer.Resources.Add("ScrollBarSize", 9d);
        // The three styles apply only to controls inside this scroll viewer, so header and
        // action-row text keep their own sizes. Any value set directly on a control, such as
        // FontSize = 15 on a TextBlock, takes priority over these setters.
        formScrollViewer.Styles.Add(new Style(x => x.OfType<TextBlock>())
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 14d),
                new Setter(TextBlock.FontWeightProperty, FontWeight.Medium)
            }
        });
        formScrollViewer.Styles.Add(new Style(x => x.OfType<TextBox>())
        {
            Setters =
            {
                new Setter(TemplatedControl.FontSizeProperty, 15d),
                new Setter(TemplatedControl.FontWeightProperty, FontWeight.Normal),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(10))
            }
        });
        formScrollViewer.Styles.Add(new Style(x => x.OfType<ComboBox>())
        {
            Setters =
            {
                new Setter(TemplatedControl.BorderBrushProperty, new ImmutableSolidColorBrush(0xFFE6E6E6)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(10))
            }
        });
        bodyGrid.Children.Add(formScrollViewer);

        var formPanel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            Margin = new Thickness(0, 0, 15, 0),
            Spacing = 15
        };
        formScrollViewer.Content = formPanel;

        // The first column is Auto with no content in it, so the picture button in column 0 takes
        // only its own width and the name field fills the rest.
        var companyGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        formPanel.Children.Add(companyGrid);

        var uploadPictureButton = new Button
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFF),
            Margin = new Thickness(0, 0, 20, 0),
            Padding = new Thickness(0)
        };
        Grid.SetColumn(uploadPictureButton, 0);
        uploadPictureButton.Bind(Button.CommandProperty, new Binding("UploadProfilePictureCommand"));
        companyGrid.Children.Add(uploadPictureButton);

        var pictureGrid = new Grid();
        // A 100-pixel corner radius on a 75x75 border exceeds half the side, so the clipped
        // content appears as a circle.
        uploadPictureButton.Content = new Border
        {
            Background = new ImmutableSolidColorBrush(0xFFF3F4F6),
            Height = 75,
            Width = 75,
            CornerRadius = new CornerRadius(100),
            ClipToBounds = true,
            Child = pictureGrid
        };

        // The image and the upload icon share one cell and show one at a time: the image when
        // IsUserProfileImageSet is true, the icon when it is false. Avalonia's "!" prefix negates
        // the bound value.
        var profileImage = new Image
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Stretch = Stretch.UniformToFill,
            ClipToBounds = true
        };
        profileImage.Bind(Visual.IsVisibleProperty, new Binding("IsUserProfileImageSet"));
        // High-quality interpolation applies because UniformToFill usually scales the picture to
        // fill the 75-pixel circle.
        RenderOptions.SetBitmapInterpolationMode(profileImage, BitmapInterpolationMode.HighQuality);
        profileImage.Bind(Image.SourceProperty, new Binding("UserProfileImage"));
        pictureGrid.Children.Add(profileImage);

        var uploadIcon = new Image
        {
            Height = 24,
            Width = 24,
            Stretch = Stretch.Uniform,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Source = new SvgImage
            {
                Source = SvgSource.Load("avares://cytaVex.apps.MVVM/Assets/upload_profile_picture.svg", null)
            }
        };
        uploadIcon.Bind(Visual.IsVisibleProperty, new Binding("!IsUserProfileImageSet"));
        pictureGrid.Children.Add(uploadIcon);

        var companyNameGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*"),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetColumn(companyNameGrid, 1);
        companyGrid.Children.Add(companyNameGrid);

        var companyNameField = new StackPanel
        {
            Margin = new Thickness(0, 0, 4, 0),
            Spacing = 5,
            VerticalAlignment = VerticalAlignment.Top
        };
        Grid.SetColumn(companyNameField, 0);
        // CreateLabel returns a TextBlock with a single Run, so more inlines can be appended. Here
        // a space and a red asterisk mark the company name as required.
        var companyNameLabel = CreateLabel(serviceProvider, "CompanyName");
        companyNameLabel.Inlines!.Add(" ");
        companyNameLabel.Inlines.Add(new Run { Text = "*", Foreground = new ImmutableSolidColorBrush(0xFFEF4444) });
        companyNameField.Children.Add(companyNameLabel);
        companyNameField.Children.Add(CreateTextBox(serviceProvider, "SupplierLocal.CompanyName", "CompanyName"));
        companyNameGrid.Children.Add(companyNameField);

        var contactGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        formPanel.Children.Add(contactGrid);

        // Contact fields fill a 2x2 grid in reading order: Phone, Fax, then Email, Website.
        // Left-column fields get a 4-pixel right margin and right-column fields a 4-pixel left
        // margin, giving an 8-pixel gutter.
        var contactFieldsGrid = CreateTwoByTwoGrid();
        Grid.SetColumn(contactFieldsGrid, 1);
        contactGrid.Children.Add(contactFieldsGrid);

        PlaceInGrid(contactFieldsGrid,
            CreateField(serviceProvider, "Phone", "SupplierLocal.Phone", "Phone", new Thickness(0, 0, 4, 0)), 0, 0);
        PlaceInGrid(contactFieldsGrid,
            CreateField(serviceProvider, "Fax", "SupplierLocal.Fax", "Fax", new Thickness(4, 0, 0, 0)), 0, 1);
        PlaceInGrid(contactFieldsGrid,
            CreateField(serviceProvider, "Email", "SupplierLocal.Email", "Email", new Thickness(0, 0, 4, 0)), 1, 0);
        PlaceInGrid(contactFieldsGrid,
            CreateField(serviceProvider, "Website", "SupplierLocal.Website", "Website", new Thickness(4, 0, 0, 0)), 1, 1);

        var contactSeparator = CreateSeparator(page);
        Grid.SetRow(contactSeparator, 1);
        formPanel.Children.Add(contactSeparator);

        var addressField = CreateField(serviceProvider, "Address", "SupplierLocal.CompanyAddress", "Address", new Thickness(0, 0, 4, 0));
        Grid.SetColumn(addressField, 0);
        formPanel.Children.Add(addressField);

        var locationGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        formPanel.Children.Add(locationGrid);

        // Two equal columns hold the city text field and the country combo box side by side.
        var locationFieldsGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetColumn(locationFieldsGrid, 1);
        locationGrid.Children.Add(locationFieldsGrid);

        var cityField = CreateField(serviceProvider, "City", "SupplierLocal.CompanyCity", "EnterCity", new Thickness(4, 0, 0, 0));
        Grid.SetColumn(cityField, 0);
        locationFieldsGrid.Children.Add(cityField);

        var countryField = new StackPanel { Margin = new Thickness(4, 0, 0, 0), Spacing = 5 };
        Grid.SetColumn(countryField, 1);
        countryField.Children.Add(CreateLabel(serviceProvider, "Country"));
        var countryComboBox = new ComboBox
        {
            BorderBrush = new ImmutableSolidColorBrush(0xFFE6E6E6),
            Height = 40,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        countryComboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("CountryList"));
        // Clears any selection before the SelectedItem binding is attached. The view model's
        // SelectedCountry then decides the initial selection, and a null value leaves the box
        // empty.
        countryComboBox.SelectedIndex = -1;
        countryComboBox.Bind(SelectingItemsControl.SelectedItemProperty,
            new Binding("SelectedCountry") { Mode = BindingMode.TwoWay });
        // The template ignores its item argument and builds a fresh control per item with
        // BuildCountryItemTemplate. Each built control binds to the item through its DataContext.
        countryComboBox.ItemTemplate = new FuncDataTemplate<object>(
            (_, _) => (Control)BuildCountryItemTemplate(serviceProvider));
        countryField.Children.Add(countryComboBox);
        locationFieldsGrid.Children.Add(countryField);

        var locationSeparator = CreateSeparator(page);
        Grid.SetRow(locationSeparator, 1);
        formPanel.Children.Add(locationSeparator);

        var categoryField = new StackPanel { Spacing = 5 };
        formPanel.Children.Add(categoryField);
        categoryField.Children.Add(CreateLabel(serviceProvider, "SupplierCategory"));

        var categoryGrid = new Grid();
        categoryField.Children.Add(categoryGrid);

        // The toggle acts as the category picker's face. Its checked state is the single source of
        // truth for whether the popup is open.
        var groupsToggleButton = new ToggleButton
        {
            Name = "GroupsToggleButton",
            CornerRadius = new CornerRadius(10),
            BorderBrush = new ImmutableSolidColorBrush(0xFFE6E6E6),
            Background = new ImmutableSolidColorBrush(0x00FFFFFF),
            BorderThickness = new Thickness(1),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Padding = new Thickness(8, 0, 12, 0),
            Margin = new Thickness(0),
            Height = 40,
            Foreground = new ImmutableSolidColorBrush(0xFF000000)
        };
        nameScope.Register("GroupsToggleButton", groupsToggleButton);
        groupsToggleButton.Classes.Add("HasLightDarkHoverWithNoScale");
        // Two-way, so the view model can open or close the popup by setting IsCategoryPopupOpen,
        // and a user click updates that property.
        groupsToggleButton.Bind(ToggleButton.IsCheckedProperty,
            new Binding("IsCategoryPopupOpen") { Mode = BindingMode.TwoWay });
        categoryGrid.Children.Add(groupsToggleButton);

        var toggleContentGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Background = new ImmutableSolidColorBrush(0x00FFFFFF)
        };
        groupsToggleButton.Content = toggleContentGrid;

        // The placeholder and the selected category name share column 0, and
        // IsThereSelectedCategory shows exactly one of them. Opacity 0.75 distinguishes the
        // placeholder from a real selection.
        var categoryPlaceholderText = new TextBlock
        {
            FontSize = 15,
            VerticalAlignment = VerticalAlignment.Center,
            Opacity = 0.75
        };
        Grid.SetColumn(categoryPlaceholderText, 0);
        SetLocalized(categoryPlaceholderText, TextBlock.TextProperty, Localize(serviceProvider, "SelectASupplierCategory"));
        categoryPlaceholderText.Bind(Visual.IsVisibleProperty, new Binding("!IsThereSelectedCategory"));
        toggleContentGrid.Children.Add(categoryPlaceholderText);

        var selectedCategoryText = new TextBlock
        {
            FontSize = 15,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(selectedCategoryText, 0);
        selectedCategoryText.Bind(TextBlock.TextProperty, new Binding("SelectedCategory.Name"));
        selectedCategoryText.Bind(Visual.IsVisibleProperty, new Binding("IsThereSelectedCategory"));
        toggleContentGrid.Children.Add(selectedCategoryText);

        var arrowViewbox = new Viewbox
        {
            Height = 8,
            VerticalAlignment = VerticalAlignment.Center,
            Child = new Path
            {
                Data = FindStaticResource(page, "SmallArrowDownIcon") as Geometry,
                Stretch = Stretch.Uniform,
                Fill = new ImmutableSolidColorBrush(0xFF858895)
            }
        };
        Grid.SetColumn(arrowViewbox, 1);
        toggleContentGrid.Children.Add(arrowViewbox);

        // IsLightDismissEnabled closes the popup on a click outside it. That sets IsOpen to false,
        // which flows back through the binding below to the toggle's IsChecked and then to
        // IsCategoryPopupOpen.
        var categoryPopup = new Popup
        {
            Placement = PlacementMode.BottomEdgeAlignedLeft,
            IsLightDismissEnabled = true,
            PlacementTarget = groupsToggleButton,
            MaxHeight = 385
        };
        // The ElementName lookup uses nameScope explicitly, because the page has no name scope of
        // its own until the end of PopulateLayout. The weak reference keeps the binding from
        // holding the scope alive.
        categoryPopup.Bind(Popup.IsOpenProperty, new Binding("IsChecked")
        {
            ElementName = "GroupsToggleButton",
            Mode = BindingMode.TwoWay,
            NameScope = new WeakReference<INameScope?>(nameScope)
        });
        categoryGrid.Children.Add(categoryPopup);

        // The popup rows are sized as follows: search box sized to content, category list taking
        // the rest up to the popup's 385-pixel maximum height, and the add button sized to
        // content.
        var popupGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            Margin = new Thickness(0, 6, 0, 6)
        };
        categoryPopup.Child = new Border
        {
            Width = 425,
            CornerRadius = new CornerRadius(8),
            Background = new ImmutableSolidColorBrush(0xFFFFFFFF),
            BorderThickness = new Thickness(1),
            BorderBrush = new ImmutableSolidColorBrush(0xFFE6E6E6),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Child = popupGrid
        };

        var searchGrid = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(6, 2, 6, 9)
        };
        Grid.SetRow(searchGrid, 0);
        popupGrid.Children.Add(searchGrid);

        // The search icon and loading indicator sit in the same cell as the text box. ZIndex 100
        // keeps them drawn above the text box, which is added after them.
        searchGrid.Children.Add(new Viewbox
        {
            Height = 16,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(12, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            ZIndex = 100,
            Child = new Path
            {
                Data = FindStaticResource(page, "SearchIcon") as Geometry,
                Fill = new ImmutableSolidColorBrush(0xFF5D5F60),
                Stretch = Stretch.Uniform
            }
        });

        var searchingIndicator = new Viewbox
        {
            Height = 15,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 0, 12, 0),
            VerticalAlignment = VerticalAlignment.Center,
            ZIndex = 100
        };
        // Visible while the view model's IsContactSearching is true. The CircularRotateLoading
        // class supplies the indicator's appearance through styles.
        searchingIndicator.Bind(Visual.IsVisibleProperty, new Binding("IsContactSearching"));
        searchingIndicator.Classes.Add("CircularRotateLoading");
        searchGrid.Children.Add(searchingIndicator);

        var searchTextBox = new TextBox
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFF),
            FontSize = 15,
            FontWeight = FontWeight.Medium,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Center,
            CornerRadius = new CornerRadius(10)
        };
        // TextBox.Text binds two-way by default, so typing updates SearchCategoryText. That
        // property feeds the SearchedCategories list shown below.
        searchTextBox.Bind(TextBox.TextProperty, new Binding("SearchCategoryText"));
        searchTextBox.Classes.Add("StyledLightBorderBrushTextBox");
        searchTextBox.Classes.Add("HasIconOnLeftAndRight");
        SetLocalized(searchTextBox, TextBox.WatermarkProperty, Localize(serviceProvider, "SearchHere"));
        searchGrid.Children.Add(searchTextBox);

        var categoriesScrollViewer = new ScrollViewer
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Margin = new Thickness(0, 0, 0, 15)
        };
        Grid.SetRow(categoriesScrollViewer, 1);
        popupGrid.Children.Add(categoriesScrollViewer);

        var categoriesItemsControl = new ItemsControl { HorizontalAlignment = HorizontalAlignment.Stretch };
        categoriesItemsControl.Bind(ItemsControl.ItemsSourceProperty, new Binding("SearchedCategories"));
        // Both templates are factories, so each use gets new controls from BuildCategoryItemsPanel
        // and BuildCategoryItemTemplate rather than sharing one instance.
        categoriesItemsControl.ItemsPanel = new FuncTemplate<Panel?>(
            () => (Panel)BuildCategoryItemsPanel(serviceProvider));
        categoriesItemsControl.ItemTemplate = new FuncDataTemplate<object>(
            (_, _) => (Control)BuildCategoryItemTemplate(serviceProvider));
        categoriesScrollViewer.Content = categoriesItemsControl;

        var addCategoryButton = new Button
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFF),
            Padding = new Thickness(0),
            Margin = new Thickness(0, 0, 0, 7),
            HorizontalAlignment = HorizontalAlignment.Center,
            HorizontalContentAlignment = HorizontalAlignment.Center
        };
        Grid.SetRow(addCategoryButton, 2);
        // OpenAddCategoryViewCommand is bound here. The view model's IsOpenAddEditCategoryView
        // property controls the sliding flyout added at the end of the layout.
        addCategoryButton.Bind(Button.CommandProperty, new Binding("OpenAddCategoryViewCommand"));
        popupGrid.Children.Add(addCategoryButton);

        var addCategoryPanel = new StackPanel { Spacing = 9, Orientation = Orientation.Horizontal };
        addCategoryButton.Content = addCategoryPanel;

        addCategoryPanel.Children.Add(new Viewbox
        {
            Height = 15,
            VerticalAlignment = VerticalAlignment.Center,
            Child = new Path
            {
                Data = FindStaticResource(page, "AddIcon") as Geometry,
                Stretch = Stretch.Uniform,
                Fill = new ImmutableSolidColorBrush(0xFF1794E0)
            }
        });

        var addCategoryText = new TextBlock
        {
            FontSize = 15,
            FontWeight = FontWeight.SemiBold,
            Foreground = new ImmutableSolidColorBrush(0xFF1794E0),
            VerticalAlignment = VerticalAlignment.Center
        };
        SetLocalized(addCategoryText, TextBlock.TextProperty, Localize(serviceProvider, "AddASupplierCategory"));
        addCategoryPanel.Children.Add(addCategoryText);

        var categorySeparator = CreateSeparator(page);
        Grid.SetRow(categorySeparator, 1);
        formPanel.Children.Add(categorySeparator);

        var taxGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        formPanel.Children.Add(taxGrid);

        // The tax grid fills only three of its four cells with text fields. The fourth cell, row 1
        // column 1, holds the TVA checkbox.
        var taxFieldsGrid = CreateTwoByTwoGrid();
        Grid.SetColumn(taxFieldsGrid, 1);
        taxGrid.Children.Add(taxFieldsGrid);

        PlaceInGrid(taxFieldsGrid,
            CreateField(serviceProvider, "Nis", "SupplierLocal.Nis", "EnterNis", new Thickness(0, 0, 4, 0)), 0, 0);
        PlaceInGrid(taxFieldsGrid,
            CreateField(serviceProvider, "CompanyRegistrationNumber", "SupplierLocal.CompantRegistrationNumber",
                "EnterCompanyRegistrationNumber", new Thickness(4, 0, 0, 0)), 0, 1);
        PlaceInGrid(taxFieldsGrid,
            CreateField(serviceProvider, "Tva", "SupplierLocal.Tva", "EnterTva", new Thickness(0, 0, 4, 0)), 1, 0);

        // Bottom alignment lines the checkbox up with the text box next to it rather than with
        // that field's label.
        var tvaApplicableField = new StackPanel
        {
            Margin = new Thickness(4, 0, 0, 0),
            Spacing = 5,
            VerticalAlignment = VerticalAlignment.Bottom
        };
        var tvaApplicableCheckBox = new CheckBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        // CheckBox inherits IsChecked from ToggleButton, which is why the ToggleButton property is
        // used here. The value is a nullable bool bound to SupplierLocal.IsTvaApplicable.
        tvaApplicableCheckBox.Bind(ToggleButton.IsCheckedProperty, new Binding("SupplierLocal.IsTvaApplicable"));
        SetLocalized(tvaApplicableCheckBox, ContentControl.ContentProperty, Localize(serviceProvider, "IsTvaApplicable"));
        tvaApplicableField.Children.Add(tvaApplicableCheckBox);
        PlaceInGrid(taxFieldsGrid, tvaApplicableField, 1, 1);

        formPanel.Children.Add(CreateSeparator(page));

        var socialGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        formPanel.Children.Add(socialGrid);

        // Only three cells of this 2x2 grid are filled: Facebook, Instagram and Twitter.
        var socialFieldsGrid = CreateTwoByTwoGrid();
        Grid.SetColumn(socialFieldsGrid, 1);
        socialGrid.Children.Add(socialFieldsGrid);

        PlaceInGrid(socialFieldsGrid,
            CreateField(serviceProvider, "Facebook", "SupplierLocal.Facebook", "EnterFacebook", new Thickness(0, 0, 4, 0)), 0, 0);
        PlaceInGrid(socialFieldsGrid,
            CreateField(serviceProvider, "Instagram", "SupplierLocal.Instagram", "EnterInstagram", new Thickness(4, 0, 0, 0)), 0, 1);
        PlaceInGrid(socialFieldsGrid,
            CreateField(serviceProvider, "Twitter", "SupplierLocal.Twitter", "EnterTwitter", new Thickness(4, 0, 0, 0)), 1, 0);

        // Right-aligned in the body's Auto row below the scroll viewer, so Cancel and Save never
        // scroll out of view.
        var actionsPanel = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            Orientation = Orientation.Horizontal,
            Spacing = 10
        };
        Grid.SetRow(actionsPanel, 1);
        bodyGrid.Children.Add(actionsPanel);

        // Cancel's tooltip and its content both use the "Cancel" key.
        var cancelButton = new Button
        {
            Background = new ImmutableSolidColorBrush(0xFFFAFAFA),
            BorderBrush = new ImmutableSolidColorBrush(0x00FFFFFF),
            CornerRadius = new CornerRadius(5),
            Height = 35,
            HorizontalAlignment = HorizontalAlignment.Right,
            Padding = new Thickness(20, 5, 20, 5)
        };
        SetLocalized(cancelButton, ToolTip.TipProperty, Localize(serviceProvider, "Cancel"));
        cancelButton.Bind(Button.CommandProperty, new Binding("CancelButtonCommand"));
        SetLocalized(cancelButton, ContentControl.ContentProperty, Localize(serviceProvider, "Cancel"));
        actionsPanel.Children.Add(cancelButton);

        var saveButton = new Button
        {
            Background = new ImmutableSolidColorBrush(0xFF1794E0),
            BorderBrush = new ImmutableSolidColorBrush(0xFF1794E0),
            Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
            HorizontalAlignment = HorizontalAlignment.Right,
            Padding = new Thickness(20, 5, 20, 5)
        };
        // The tooltip uses the "SaveSupplier" key while the content uses the shorter "Save" key.
        SetLocalized(saveButton, ToolTip.TipProperty, Localize(serviceProvider, "SaveSupplier"));
        saveButton.Bind(Button.CommandProperty, new Binding("SaveButtonCommand"));
        SetLocalized(saveButton, ContentControl.ContentProperty, Localize(serviceProvider, "Save"));
        actionsPanel.Children.Add(saveButton);

        // The overlay covers only root row 1, so the header and its close button stay uncovered.
        // Added after the body, it draws over the form whenever IsFreezeMainWindow is true.
        var freezeOverlay = new Border
        {
            Background = new ImmutableSolidColorBrush(0x80808080),
            CornerRadius = new CornerRadius(15, 0, 0, 15),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        Grid.SetRow(freezeOverlay, 1);
        freezeOverlay.Bind(Visual.IsVisibleProperty, new Binding("IsFreezeMainWindow"));
        // The behavior's IsFocused property follows the same IsFreezeMainWindow flag that shows
        // the overlay.
        var focusBehavior = new FocusOnConditionBehavior();
        focusBehavior.Bind(FocusOnConditionBehavior.IsFocusedProperty, new Binding("IsFreezeMainWindow"));
        Interaction.GetBehaviors(freezeOverlay).Add(focusBehavior);
        rootGrid.Children.Add(freezeOverlay);

        // Added last to row 1, so when open it draws over both the form and the freeze overlay.
        // Its content is an AddEditCategoryView whose DataContext is the view model's
        // AddEditCategoryVm.
        var categoryFlyout = new SlidingFlyoutPanel
        {
            Direction = SlideDirection.Left,
            VerticalAlignment = VerticalAlignment.Bottom,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetRow(categoryFlyout, 1);
        categoryFlyout.Bind(SlidingFlyoutPanel.IsOpenProperty, new Binding("IsOpenAddEditCategoryView"));
        var categoryView = new AddEditCategoryView();
        categoryView.Bind(StyledElement.DataContextProperty, new Binding("AddEditCategoryVm"));
        categoryFlyout.Content = categoryView;
        rootGrid.Children.Add(categoryFlyout);

        // Attaching the scope makes the three registered names findable from the page. Completing
        // it marks registration as finished, so no names can be added afterward.
        NameScope.SetNameScope(page, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// ProvideValue may return a binding or a plain value, so callers pass the result to
    /// SetLocalized rather than assigning it directly.
    /// </summary>
    private static object? Localize(IServiceProvider serviceProvider, string key) =>
        new LanguageLocalizeExtension(key).ProvideValue(serviceProvider);

    /// <summary>
    /// If value is a binding, the property is bound and follows language changes; otherwise the
    /// value is set once. A null value is also set as-is, clearing the property to null.
    /// </summary>
    private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, object? value)
    {
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }

    /// <summary>
    /// Looks up the key from the host first and then from the application's resources. The second
    /// step covers lookups made before the page is attached to a tree that reaches the application.
    /// If neither has the key, or no application exists, the result is null.
    /// </summary>
    private static object? FindStaticResource(IResourceHost host, string key)
    {
        if (host.TryFindResource(key, out var value))
            return value;

        return Application.Current != null && Application.Current.TryFindResource(key, out value) ? value : null;
    }

    /// <summary>
    /// Two equal columns and two equal rows give each cell a quarter of the area, so paired fields
    /// keep matching widths.
    /// </summary>
    private static Grid CreateTwoByTwoGrid() => new Grid
    {
        ColumnDefinitions = new ColumnDefinitions("*,*"),
        RowDefinitions = new RowDefinitions("*,*"),
        VerticalAlignment = VerticalAlignment.Stretch,
        HorizontalAlignment = HorizontalAlignment.Stretch
    };

    /// <summary>
    /// Sets the attached row and column before adding the control. A control added without these
    /// stays in cell 0,0.
    /// </summary>
    private static void PlaceInGrid(Grid grid, Control control, int row, int column)
    {
        Grid.SetRow(control, row);
        Grid.SetColumn(control, column);
        grid.Children.Add(control);
    }

    /// <summary>
    /// The text sits in a Run inside Inlines rather than in TextBlock.Text, so callers can append
    /// further runs after the localized label.
    /// </summary>
    private static TextBlock CreateLabel(IServiceProvider serviceProvider, string labelKey)
    {
        var label = new TextBlock();
        var run = new Run();
        SetLocalized(run, Run.TextProperty, Localize(serviceProvider, labelKey));
        label.Inlines!.Add(run);
        return label;
    }

    /// <summary>
    /// textPath is a view-model path such as "SupplierLocal.Phone". Text binds two-way by default,
    /// so edits write back to that path.
    /// </summary>
    private static TextBox CreateTextBox(IServiceProvider serviceProvider, string textPath, string watermarkKey)
    {
        var textBox = new TextBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        textBox.Bind(TextBox.TextProperty, new Binding(textPath));
        SetLocalized(textBox, TextBox.WatermarkProperty, Localize(serviceProvider, watermarkKey));
        return textBox;
    }

    /// <summary>
    /// Stacks a localized label above a bound text box with 5 pixels between them. The caller's
    /// margin sets which side of a two-column grid the gutter falls on.
    /// </summary>
    private static StackPanel CreateField(IServiceProvider serviceProvider, string labelKey, string textPath,
        string watermarkKey, Thickness margin)
    {
        var field = new StackPanel
        {
            Margin = margin,
            Spacing = 5,
            VerticalAlignment = VerticalAlignment.Top
        };
        field.Children.Add(CreateLabel(serviceProvider, labelKey));
        field.Children.Add(CreateTextBox(serviceProvider, textPath, watermarkKey));
        return field;
    }

    /// <summary>
    /// Each separator takes 31 pixels of height: a 1-pixel line plus 15 pixels above and below. If
    /// DefaultSepartorBrush is not found, the line has no background but still takes that space.
    /// </summary>
    private static Border CreateSeparator(IResourceHost host)
    {
        var separator = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Height = 1,
            CornerRadius = new CornerRadius(5),
            Margin = new Thickness(3, 15, 16, 15)
        };
        separator.Background = FindStaticResource(host, "DefaultSepartorBrush") as IBrush;
        return separator;
    }
}
