/*
 * Builds the company add/edit editor's entire visual tree in code: BuildLayout puts a header row
 * (title and close button) above a body holding a scrolling form, a separator, a read-only
 * user/role grid, a save error banner and a footer. Every value-bearing control is tied to the
 * DataContext through BindTo string paths, so renaming a view model property silently breaks its
 * binding here. Text comes from SetLocalized, fixed sizes and spacing from SetStaticResource (read
 * once at build time) and colours from BindDynamicResource (followed live). The small Create*
 * helpers are composed top-down and own no shared state.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.ReactiveUI;
using Avalonia.Svg.Skia;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Settings.ViewModels.Tabs.CompanySettings;
using ShapePath = Avalonia.Controls.Shapes.Path;

namespace CytaVex.Modules.Settings.Views.Tabs.CompanySettingsTabs;

public partial class AddEditCompanyView : ReactiveUserControl<AddEditCompanyViewModel>
{
    /// <summary>
    /// Sets the view's own width, classes and Content, then fills a two-row grid: the Auto row
    /// takes the header's natural height and the star row gives the body everything left.
    /// </summary>
    private static void BuildLayout(IServiceProvider serviceProvider, AddEditCompanyView view)
    {
        // The width is read once from application resources; if PanelWidthShort is missing the
        // width stays unset and the view sizes to its content instead of failing.
        SetStaticResource(view, Layoutable.WidthProperty, "PanelWidthShort");
        view.Classes.Add("EditorForm");
        view.Classes.Add("FormActions");

        var layoutRoot = new Grid();
        view.Content = layoutRoot;

        var content = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        layoutRoot.Children.Add(content);

        content.Children.Add(CreateHeader(serviceProvider));
        content.Children.Add(CreateBody(serviceProvider));
    }

    /// <summary>
    /// The two titles share column 0 and bind visibility to opposite forms of IsEditing, so exactly
    /// one shows; the close button sits in the Auto column 1 at the right edge.
    /// </summary>
    private static Grid CreateHeader(IServiceProvider serviceProvider)
    {
        var header = new Grid
        {
            Background = Brushes.Transparent,
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetRow(header, 0);
        SetStaticResource(header, Layoutable.MarginProperty, "GapSectionBottom");

        // The "!" prefix in the binding path negates the boolean, so the AddCompany title shows
        // while IsEditing is false.
        header.Children.Add(CreateTitle("AddCompany", "!IsEditing", serviceProvider));
        header.Children.Add(CreateTitle("EditCompany", "IsEditing", serviceProvider));

        var closeButton = new Button();
        closeButton.Classes.Add("PanelClose");
        Grid.SetColumn(closeButton, 1);
        SetLocalized(closeButton, ToolTip.TipProperty, "ClosePopup", serviceProvider);
        BindTo(closeButton, Button.CommandProperty, "CloseCommand");

        var closeIcon = new ShapePath { Stretch = Stretch.Uniform };
        SetStaticResource(closeIcon, ShapePath.DataProperty, "CloseIcon");
        // The Viewbox fixes the icon height at 12 and the Uniform stretch scales the path geometry
        // to fit it without distortion.
        closeButton.Content = new Viewbox { Height = 12, Child = closeIcon };
        header.Children.Add(closeButton);

        return header;
    }

    /// <summary>
    /// Both titles are built here so they share the margin, class and column; only the localized
    /// key and the visibility path differ.
    /// </summary>
    private static TextBlock CreateTitle(string key, string visibilityPath, IServiceProvider serviceProvider)
    {
        var title = new TextBlock { Margin = new Thickness(16, 16, 0, 0) };
        title.Classes.Add("Title");
        Grid.SetColumn(title, 0);
        SetLocalized(title, TextBlock.TextProperty, key, serviceProvider);
        BindTo(title, Visual.IsVisibleProperty, visibilityPath);
        return title;
    }

    /// <summary>
    /// Rows are form (*), separator (Auto), user roles (0.4*) and footer (Auto); star rows split
    /// what the Auto rows leave, so with 700 units left the form gets 500 and the roles grid 200.
    /// </summary>
    private static Grid CreateBody(IServiceProvider serviceProvider)
    {
        var body = new Grid
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            RowDefinitions = new RowDefinitions("*,Auto,0.4*,Auto"),
            Margin = new Thickness(16, 0, 16, 16)
        };
        Grid.SetRow(body, 1);

        body.Children.Add(CreateFormScroller(serviceProvider));

        var separator = new Border
        {
            Height = 1,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(-13, 4, -13, 4)
        };
        Grid.SetRow(separator, 1);
        BindDynamicResource(separator, Border.BackgroundProperty, "DefaultSepartorBrush");
        body.Children.Add(separator);

        body.Children.Add(CreateUserRoles(serviceProvider));
        // The save error banner is also placed in row 2; being bottom-aligned and centred, it
        // overlays the lower part of the user/role grid instead of taking its own row.
        body.Children.Add(CreateSaveError());

        // Save runs SaveCommand while cancel reuses CloseCommand, the same command the header's
        // close button binds.
        var footer = new EditorFooter();
        Grid.SetRow(footer, 3);
        SetLocalized(footer, EditorFooter.PrimaryTextProperty, "Save", serviceProvider);
        BindTo(footer, EditorFooter.PrimaryCommandProperty, "SaveCommand");
        BindTo(footer, EditorFooter.CancelCommandProperty, "CloseCommand");
        body.Children.Add(footer);

        return body;
    }

    private static ScrollViewer CreateFormScroller(IServiceProvider serviceProvider)
    {
        // The -15 right margin pushes the scroller into the body's 16-unit right margin, and the
        // form's 24-unit right margin keeps the fields clear of the strip where the vertical
        // scroll bar appears.
        var scrollViewer = new ScrollViewer
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Margin = new Thickness(0, 0, -15, 8)
        };
        Grid.SetRow(scrollViewer, 0);
        // Adding ScrollBarSize to the scroller's own resources overrides any value found higher
        // up, for lookups made from inside this scroller.
        scrollViewer.Resources.Add("ScrollBarSize", 9d);

        // Sections are stacked in order: logo, information, fiscal identity, contact.
        var form = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 0, 24, 8)
        };
        SetStaticResource(form, StackPanel.SpacingProperty, "GapComfortable");
        scrollViewer.Content = form;

        form.Children.Add(CreateLogoButton(serviceProvider));
        form.Children.Add(CreateInformationSection(serviceProvider));
        form.Children.Add(CreateFiscalIdentitySection(serviceProvider));
        form.Children.Add(CreateContactSection(serviceProvider));

        return scrollViewer;
    }

    /// <summary>
    /// The whole circular frame is the button, so clicking anywhere on the logo or placeholder runs
    /// Logo.UploadCommand.
    /// </summary>
    private static Button CreateLogoButton(IServiceProvider serviceProvider)
    {
        var logoButton = new Button { Background = Brushes.Transparent };
        logoButton.Classes.Add("NoPadding");
        BindTo(logoButton, Button.CommandProperty, "Logo.UploadCommand");
        SetStaticResource(logoButton, Layoutable.MarginProperty, "GapComfortableBottom");
        SetLocalized(logoButton, ToolTip.TipProperty, "AddProfilePicture", serviceProvider);

        // The fixed 92x92 size plus ClipToBounds and the circular corner radius crop children to a
        // circle.
        var frame = new Border { Height = 92, Width = 92, ClipToBounds = true };
        BindDynamicResource(frame, Border.BackgroundProperty, "GrayBackgroundBrush2");
        SetStaticResource(frame, Border.CornerRadiusProperty, "CornerRadiusCircle");
        logoButton.Content = frame;

        var logoGrid = new Grid();
        frame.Child = logoGrid;

        // UniformToFill fills the square frame and crops the overflow, so a non-square logo is
        // trimmed instead of letterboxed.
        var logoImage = new Image
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Stretch = Stretch.UniformToFill,
            ClipToBounds = true
        };
        BindTo(logoImage, Visual.IsVisibleProperty, "Logo.IsSet");
        RenderOptions.SetBitmapInterpolationMode(logoImage, BitmapInterpolationMode.HighQuality);
        BindTo(logoImage, Image.SourceProperty, "Logo.Image");
        logoGrid.Children.Add(logoImage);

        // The upload placeholder is loaded from an embedded avares asset through the SVG type
        // converter when the view is built, using the invariant culture.
        var placeholder = new Image
        {
            Height = 30,
            Width = 30,
            Stretch = Stretch.Uniform,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Source = new SvgImage
            {
                Source = (SvgSource?)new SvgSourceTypeConverter().ConvertFrom(
                    null, CultureInfo.InvariantCulture, "avares://CytaVex.Apps.MVVM/Assets/upload_profile_picture.svg")
            }
        };
        // Visibility is bound to the negated Logo.IsSet, so the placeholder and the logo image are
        // never both shown.
        BindTo(placeholder, Visual.IsVisibleProperty, "!Logo.IsSet");
        logoGrid.Children.Add(placeholder);

        return logoButton;
    }

    /// <summary>
    /// Created expanded, unlike the other sections; Name, Address and Country are marked required,
    /// City is not.
    /// </summary>
    private static Expander CreateInformationSection(IServiceProvider serviceProvider)
    {
        var expander = CreateSection("Information", true, serviceProvider);
        var fields = CreateSectionPanel("GapDefault");
        expander.Content = fields;

        fields.Children.Add(CreateFieldGroup(
            CreateLabel("Name", true, serviceProvider),
            CreateTextBox("CompanyName", "CompanyName", serviceProvider)));

        fields.Children.Add(CreateFieldGroup(
            CreateLabel("Address", true, serviceProvider),
            CreateTextBox("Address", "Address", serviceProvider)));

        // The item template ignores the item and parameter arguments and builds a fresh control
        // per item through BuildCountryOptionItem.
        var countries = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemTemplate = new FuncDataTemplate<CountryOption>((_, _) => BuildCountryOptionItem())
        };
        BindTo(countries, ItemsControl.ItemsSourceProperty, "Countries");
        BindTo(countries, SelectingItemsControl.SelectedItemProperty, "SelectedCountry");
        // While IsCountryFrozen is true the combo is disabled and the hint below becomes visible;
        // both bind to the same flag, so they switch together.
        BindTo(countries, InputElement.IsEnabledProperty, "!IsCountryFrozen");

        var frozenHint = CreateMeta("CountryFrozenAccountingHasStarted", true, serviceProvider);
        BindTo(frozenHint, Visual.IsVisibleProperty, "IsCountryFrozen");

        fields.Children.Add(CreateFieldGroup(
            CreateLabel("CompanyCountry", true, serviceProvider),
            countries,
            frozenHint));

        var cityPicker = new CityPicker { HorizontalAlignment = HorizontalAlignment.Stretch };
        BindTo(cityPicker, CityPicker.CityProperty, "City", BindingMode.TwoWay);
        // OneWay pushes the selected country's code into the city picker; if SelectedCountry is
        // null the path cannot resolve and the picker's Country keeps its default.
        BindTo(cityPicker, CityPicker.CountryProperty, "SelectedCountry.Code", BindingMode.OneWay);
        SetLocalized(cityPicker, CityPicker.WatermarkProperty, "CityExamples", serviceProvider);

        fields.Children.Add(CreateFieldGroup(
            CreateLabel("City", false, serviceProvider),
            cityPicker));

        return expander;
    }

    /// <summary>
    /// Starts collapsed; none of its labels carry the required marker.
    /// </summary>
    private static Expander CreateFiscalIdentitySection(IServiceProvider serviceProvider)
    {
        var expander = CreateSection("FiscalIdentity", false, serviceProvider);
        var fields = CreateSectionPanel("GapDefault");
        expander.Content = fields;

        // Each key serves as the label key, the bound property path and the watermark key, so the
        // view model must expose a property with exactly that name.
        foreach (var key in new[] { "Nif", "Nis", "RegistreCommerce", "ArticleImposition", "BankAccount" })
        {
            fields.Children.Add(CreateFieldGroup(
                CreateLabel(key, false, serviceProvider),
                CreateTextBox(key, key, serviceProvider)));
        }

        // Here the watermark key differs from the binding path; the same hint key also supplies
        // the wrapped meta line under the box.
        var noticeMentions = CreateTextBox("FormalNoticeMentions", "FormalNoticeMentionsHint", serviceProvider);
        // AcceptsReturn lets Enter insert line breaks, and MinHeight keeps room for several lines
        // while the box is empty.
        noticeMentions.AcceptsReturn = true;
        noticeMentions.MinHeight = 80;
        fields.Children.Add(CreateFieldGroup(
            CreateLabel("FormalNoticeMentions", false, serviceProvider),
            noticeMentions,
            CreateMeta("FormalNoticeMentionsHint", true, serviceProvider)));

        var offPlanMention = CreateTextBox("OffPlanMention", "OffPlanMentionHint", serviceProvider);
        offPlanMention.AcceptsReturn = true;
        offPlanMention.MinHeight = 60;
        fields.Children.Add(CreateFieldGroup(
            CreateLabel("OffPlanMention", false, serviceProvider),
            offPlanMention,
            CreateMeta("OffPlanMentionHint", true, serviceProvider)));

        // Each checkbox is followed by a separate wrapped hint line instead of one inside the
        // checkbox.
        fields.Children.Add(CreateCheckBox("VatOnCollection", serviceProvider));
        fields.Children.Add(CreateMeta("VatOnCollectionHint", true, serviceProvider));
        fields.Children.Add(CreateCheckBox("CollectsStampDuty", serviceProvider));
        fields.Children.Add(CreateMeta("StampDutyHint", true, serviceProvider));

        // Three equal star columns; the grid is visible only while CollectsStampDuty is true, the
        // same property the checkbox above toggles.
        var stampDuty = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*,*") };
        SetStaticResource(stampDuty, Grid.ColumnSpacingProperty, "GapDefault");
        BindTo(stampDuty, Visual.IsVisibleProperty, "CollectsStampDuty");
        stampDuty.Children.Add(CreateColumnField(0, "StampDutyRate", new TextBox(), serviceProvider));
        stampDuty.Children.Add(CreateColumnField(1, "StampDutyMinimum", new TextBox(), serviceProvider));
        stampDuty.Children.Add(CreateColumnField(2, "StampDutyMaximum", new TextBox(), serviceProvider));
        fields.Children.Add(stampDuty);

        var currency = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
        SetStaticResource(currency, Grid.ColumnSpacingProperty, "GapDefault");
        // The text box is built by the caller so it can carry a watermark and an eight-character
        // input limit; CreateColumnField adds only the binding and label.
        currency.Children.Add(CreateColumnField(0, "CurrencySymbol", new TextBox { Watermark = "DA", MaxLength = 8 }, serviceProvider));
        currency.Children.Add(CreateColumnField(1, "CurrencyDecimals", new TextBox(), serviceProvider));
        fields.Children.Add(currency);

        fields.Children.Add(CreateCheckBox("CurrencySymbolFirst", serviceProvider));

        return expander;
    }

    /// <summary>
    /// The three lists differ only in keys, source path, maximum height, row separators and row
    /// template.
    /// </summary>
    private static Expander CreateContactSection(IServiceProvider serviceProvider)
    {
        var expander = CreateSection("ContactData", false, serviceProvider);
        var lists = CreateSectionPanel("GapComfortable");
        expander.Content = lists;

        lists.Children.Add(CreateContactList(
            "CompanyEmails", "CompanyEmails", "Contact.Emails", 200, false,
            new FuncDataTemplate<object>((_, _) => BuildEmailRow()), serviceProvider));

        lists.Children.Add(CreateContactList(
            "CompanyPhoneNumbers", "CompanyPhones", "Contact.PhoneNumbers", 200, false,
            new FuncDataTemplate<object>((_, _) => BuildPhoneNumberRow()), serviceProvider));

        // Bank account rows get a taller 280 limit and row separators, unlike the 200-high email
        // and phone lists.
        lists.Children.Add(CreateContactList(
            "CompanyBankAccounts", "CompanyBankAccounts", "Contact.BankAccounts", 280, true,
            new FuncDataTemplate<object>((_, _) => BuildBankAccountRow()), serviceProvider));

        return expander;
    }

    /// <summary>
    /// Occupies body row 2; the title row is Auto and the grid takes the remaining star row,
    /// scrolling vertically when rows exceed it.
    /// </summary>
    private static Grid CreateUserRoles(IServiceProvider serviceProvider)
    {
        var userRoles = new Grid
        {
            Margin = new Thickness(0, 4, 0, 8),
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            RowDefinitions = new RowDefinitions("Auto,*")
        };
        Grid.SetRow(userRoles, 2);

        var title = CreateLabel("UsersAndRoles", true, serviceProvider);
        Grid.SetRow(title, 0);
        SetStaticResource(title, Layoutable.MarginProperty, "GapDefaultBottom");
        userRoles.Children.Add(title);

        var dataGrid = new DataGrid
        {
            IsReadOnly = true,
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
        };
        Grid.SetRow(dataGrid, 1);
        BindTo(dataGrid, DataGrid.ItemsSourceProperty, "CompanyUserRoles");

        // An untitled leading column sized to its content; the remaining width is split 3:2
        // between user and role, so 500 spare units give 300 and 200.
        dataGrid.Columns.Add(new DataGridTemplateColumn
        {
            Width = DataGridLength.Auto,
            CellTemplate = new FuncDataTemplate<object>((_, _) => BuildLeadingUserCell())
        });

        // A plain binding on each row item's User.UserName; an item without a User shows an empty
        // cell.
        var userColumn = new DataGridTextColumn
        {
            Binding = new Binding("User.UserName"),
            Width = new DataGridLength(3, DataGridLengthUnitType.Star)
        };
        SetLocalized(userColumn, DataGridColumn.HeaderProperty, "User", serviceProvider);
        dataGrid.Columns.Add(userColumn);

        var roleColumn = new DataGridTemplateColumn
        {
            Width = new DataGridLength(2, DataGridLengthUnitType.Star),
            CellTemplate = new FuncDataTemplate<object>((_, _) => BuildRoleCell())
        };
        SetLocalized(roleColumn, DataGridColumn.HeaderProperty, "Role", serviceProvider);
        dataGrid.Columns.Add(roleColumn);

        userRoles.Children.Add(dataGrid);
        return userRoles;
    }

    /// <summary>
    /// Visible only while IsShowSaveError is true; its text comes from SaveErrorText.
    /// </summary>
    private static Border CreateSaveError()
    {
        var errorBorder = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(16, 0, 16, 8)
        };
        Grid.SetRow(errorBorder, 2);
        BindTo(errorBorder, Visual.IsVisibleProperty, "IsShowSaveError");
        SetStaticResource(errorBorder, Border.CornerRadiusProperty, "CornerRadiusSurface");

        // The brush's colour comes through a binding on the Color path with the RedBrush3 resource
        // extension as source, and the 0.075 opacity keeps the fill faint behind text drawn in
        // RedBrush3.
        var errorBackground = new SolidColorBrush { Opacity = 0.075 };
        errorBackground.Bind(SolidColorBrush.ColorProperty, new Binding("Color") { Source = new DynamicResourceExtension("RedBrush3") });
        errorBorder.Background = errorBackground;

        var errorText = new TextBlock
        {
            TextWrapping = TextWrapping.WrapWithOverflow,
            HorizontalAlignment = HorizontalAlignment.Center,
            TextAlignment = TextAlignment.Center
        };
        BindDynamicResource(errorText, TextBlock.ForegroundProperty, "RedBrush3");
        errorText.Classes.Add("BodyStrong");
        BindTo(errorText, TextBlock.TextProperty, "SaveErrorText");
        SetStaticResource(errorText, Layoutable.MarginProperty, "GapGroupXTightY");
        errorBorder.Child = errorText;

        return errorBorder;
    }

    /// <summary>
    /// Only the header text and initial expansion vary; the expander's content is set by the caller
    /// afterwards.
    /// </summary>
    private static Expander CreateSection(string headerKey, bool isExpanded, IServiceProvider serviceProvider)
    {
        var expander = new Expander
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            IsExpanded = isExpanded
        };
        SetLocalized(expander, HeaderedContentControl.HeaderProperty, headerKey, serviceProvider);
        return expander;
    }

    /// <summary>
    /// Spacing comes from a resource key so callers pick the gap; a missing key leaves the default
    /// spacing.
    /// </summary>
    private static StackPanel CreateSectionPanel(string spacingKey)
    {
        var panel = new StackPanel { VerticalAlignment = VerticalAlignment.Top };
        SetStaticResource(panel, StackPanel.SpacingProperty, spacingKey);
        return panel;
    }

    /// <summary>
    /// Groups a label, an editor and optional hint lines in order with the tight gap; the params
    /// array allows two or three children.
    /// </summary>
    private static StackPanel CreateFieldGroup(params Control[] children)
    {
        var group = CreateSectionPanel("GapTight");
        group.Children.AddRange(children);
        return group;
    }

    /// <summary>
    /// Places the field in the given grid column; the key names both the localized caption and the
    /// bound property.
    /// </summary>
    private static StackPanel CreateColumnField(int column, string key, TextBox textBox, IServiceProvider serviceProvider)
    {
        var field = new StackPanel();
        Grid.SetColumn(field, column);
        SetStaticResource(field, StackPanel.SpacingProperty, "GapTight");

        var label = new TextBlock();
        SetLocalized(label, TextBlock.TextProperty, key, serviceProvider);
        label.Classes.Add("Meta");
        field.Children.Add(label);

        BindTo(textBox, TextBox.TextProperty, key);
        field.Children.Add(textBox);

        return field;
    }

    /// <summary>
    /// The section stacks a dimmed title above a list; the list's rows and add and delete commands
    /// are resolved relative to sourcePath.
    /// </summary>
    private static StackPanel CreateContactList(
        string titleKey,
        string groupName,
        string sourcePath,
        double maxHeight,
        bool showRowSeparators,
        IDataTemplate rowTemplate,
        IServiceProvider serviceProvider)
    {
        var section = new StackPanel();
        SetStaticResource(section, StackPanel.SpacingProperty, "GapTight");

        var title = new TextBlock { Opacity = 0.75 };
        SetLocalized(title, TextBlock.TextProperty, titleKey, serviceProvider);
        title.Classes.Add("Body");
        section.Children.Add(title);

        var list = new DefaultableListView { MaxHeight = maxHeight, GroupName = groupName };
        // The property is set only when requested, so lists without separators keep the control's
        // own default.
        if (showRowSeparators)
            list.ShowRowSeparators = true;
        // Appending ".Rows" turns "Contact.Emails" into "Contact.Emails.Rows"; the commands follow
        // the same pattern.
        BindTo(list, DefaultableListView.RowsProperty, sourcePath + ".Rows");
        BindTo(list, DefaultableListView.AddCommandProperty, sourcePath + ".AddCommand");
        BindTo(list, DefaultableListView.DeleteCommandProperty, sourcePath + ".DeleteCommand");
        list.RowTemplate = rowTemplate;
        section.Children.Add(list);

        return section;
    }

    /// <summary>
    /// Builds the label from inlines so a required field can append a separately coloured asterisk
    /// after the localized text.
    /// </summary>
    private static TextBlock CreateLabel(string key, bool required, IServiceProvider serviceProvider)
    {
        var label = new TextBlock();

        var text = new Run();
        SetLocalized(text, Run.TextProperty, key, serviceProvider);
        // The null-forgiving operator assumes Inlines already exists on a new TextBlock; the
        // localized run is always the first inline.
        label.Inlines!.Add(text);

        if (required)
        {
            // A plain space separates the text from the red asterisk, giving "Name *".
            label.Inlines.Add(" ");
            var marker = new Run { Text = "*" };
            BindDynamicResource(marker, TextElement.ForegroundProperty, "RedBrush2");
            label.Inlines.Add(marker);
        }

        return label;
    }

    /// <summary>
    /// The path is bound with default mode; the watermark is localized independently of the path.
    /// </summary>
    private static TextBox CreateTextBox(string path, string watermarkKey, IServiceProvider serviceProvider)
    {
        var textBox = new TextBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        BindTo(textBox, TextBox.TextProperty, path);
        SetLocalized(textBox, TextBox.WatermarkProperty, watermarkKey, serviceProvider);
        return textBox;
    }

    private static TextBlock CreateMeta(string key, bool wrap, IServiceProvider serviceProvider)
    {
        var meta = new TextBlock();
        SetLocalized(meta, TextBlock.TextProperty, key, serviceProvider);
        meta.Classes.Add("Meta");
        // Wrapping is opt-in; without it a long hint stays on one line and is clipped by the panel
        // width.
        if (wrap)
            meta.TextWrapping = TextWrapping.Wrap;
        return meta;
    }

    /// <summary>
    /// The key supplies both the bound IsChecked path and the localized content, so it must exist
    /// as a property and as a localization key.
    /// </summary>
    private static CheckBox CreateCheckBox(string key, IServiceProvider serviceProvider)
    {
        var checkBox = new CheckBox();
        BindTo(checkBox, ToggleButton.IsCheckedProperty, key);
        SetLocalized(checkBox, ContentControl.ContentProperty, key, serviceProvider);
        return checkBox;
    }

    /// <summary>
    /// The localize extension may return a binding that tracks language changes or a fixed value; a
    /// binding is attached with Bind, anything else is set once with SetValue.
    /// </summary>
    private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, string key, IServiceProvider serviceProvider)
    {
        var value = new LanguageLocalizeExtension(key).ProvideValue(serviceProvider);
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }

    /// <summary>
    /// Looks the key up in application resources only, not the element's tree, and once; a later
    /// theme or resource change is not picked up, and a missing key leaves the property untouched.
    /// </summary>
    private static void SetStaticResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        var value = Application.Current?.FindResource(key);
        if (value != null)
            target.SetValue(property, value);
    }

    /// <summary>
    /// Unlike SetStaticResource, this observes the resource through the element itself, so the
    /// value resolves through the element's tree and updates whenever the resource changes.
    /// </summary>
    private static void BindDynamicResource(StyledElement target, AvaloniaProperty property, string key) =>
        target.Bind(property, target.GetResourceObservable(key));

    /// <summary>
    /// The binding has no explicit source, so it resolves against the target's inherited
    /// DataContext; Default lets each property use its own default mode.
    /// </summary>
    private static void BindTo(AvaloniaObject target, AvaloniaProperty property, string path, BindingMode mode = BindingMode.Default) =>
        target.Bind(property, new Binding(path) { Mode = mode });
}
