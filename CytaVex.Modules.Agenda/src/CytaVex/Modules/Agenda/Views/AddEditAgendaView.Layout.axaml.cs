/*
 * Builds the agenda add/edit editor panel's visual tree in code and binds it by path to the view
 * model's properties and commands. The tree holds a header, a scrolling form, a save-error banner
 * and a footer, with a scrim and an add-client flyout stacked above them. InitializeComponent
 * creates one NameScope, passes it down so the client toggle button can register its name, and
 * attaches and completes the scope only after every builder has run. SetResource copies an
 * application resource once at build time, and BindResource follows a resource through the
 * element's tree. Localize runs LanguageLocalizeExtension by hand through a minimal
 * IProvideValueTarget.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Avalonia.Xaml.Interactivity;
using CytaVex.Apps.MVVM.Behaviors;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Enums;
using CytaVex.Modules.Agenda.ViewModels;
using ReactiveUI;
using Splat;
using Path = Avalonia.Controls.Shapes.Path;

namespace CytaVex.Modules.Agenda.Views;

public partial class AddEditAgendaView : ReactiveUserControl<AddEditAgendaViewModel>
{
    /// <summary>
    /// The root grid has no rows or columns, so its three children overlap and later ones draw on
    /// top. The scrim covers the editor, and the add-client flyout covers both. Row placement
    /// inside editorGrid is set by CreateHeader (row 0, Auto) and CreateBody (row 1, star). The
    /// scope is completed last, so every Register call made while building happens before it.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        SetResource(this, WidthProperty, "PanelWidthShort");
        Classes.Add("EditorForm");
        Classes.Add("FormActions");

        var editorGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        editorGrid.Children.Add(CreateHeader());
        editorGrid.Children.Add(CreateBody(nameScope));

        var rootGrid = new Grid();
        Content = rootGrid;
        rootGrid.Children.Add(editorGrid);
        rootGrid.Children.Add(CreateScrim());
        rootGrid.Children.Add(CreateAddClientFlyout());

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    private static Grid CreateHeader()
    {
        // A transparent rather than null background makes the empty parts of the header
        // hit-testable.
        var header = new Grid
        {
            Background = Brushes.Transparent,
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetRow(header, 0);
        SetResource(header, MarginProperty, "GapSectionBottom");

        var title = new TextBlock
        {
            Margin = new Thickness(16, 16, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(title, 0);
        title.Classes.Add("Title");
        // The extension receives a Binding to PageName instead of a fixed key, so the title comes
        // from the view model rather than from this code.
        Localize(title, TextBlock.TextProperty, new LanguageLocalizeExtension(new Binding("PageName")));

        var closeButton = new Button
        {
            Content = new Viewbox { Height = 12, Child = CreateIcon("CloseIcon") }
        };
        closeButton.Classes.Add("PanelClose");
        Grid.SetColumn(closeButton, 1);
        Localize(closeButton, ToolTip.TipProperty, "ClosePopup");
        // The close button and the footer's cancel action both bind to CloseCommand.
        closeButton.Bind(Button.CommandProperty, new Binding("CloseCommand"));

        header.Children.Add(title);
        header.Children.Add(closeButton);
        return header;
    }

    /// <summary>
    /// The body fills the star row of editorGrid. Inside it, the scroll viewer and the save-error
    /// banner share row 0, and the footer sits in the Auto row 1. The banner is added after the
    /// scroll viewer, so it draws over the lower part of the form instead of taking layout space.
    /// </summary>
    private Grid CreateBody(NameScope nameScope)
    {
        var body = new Grid
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            RowDefinitions = new RowDefinitions("*,Auto"),
            Margin = new Thickness(16, 0, 16, 16)
        };
        Grid.SetRow(body, 1);

        // The -15 right margin pulls the scroll viewer into the body's 16 right margin (16 - 15
        // leaves 1). The scrollbar therefore sits outside the form column. Disabling horizontal
        // scrolling makes the content measure against the viewport width, so fields stretch rather
        // than grow sideways.
        var formScrollViewer = new ScrollViewer
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Margin = new Thickness(0, 0, -15, 8),
            Content = CreateForm(nameScope)
        };
        Grid.SetRow(formScrollViewer, 0);
        formScrollViewer.Classes.Add("SmallBarAndPadding");

        body.Children.Add(formScrollViewer);
        body.Children.Add(CreateSaveError());
        body.Children.Add(CreateFooter());
        return body;
    }

    /// <summary>
    /// Children are added in display order from top to bottom. Several sections are shown or hidden
    /// by view-model flags, and a hidden StackPanel child takes no space.
    /// </summary>
    private StackPanel CreateForm(NameScope nameScope)
    {
        var form = new StackPanel { VerticalAlignment = VerticalAlignment.Stretch };
        SetResource(form, MarginProperty, "GapGroupRight");
        SetResource(form, StackPanel.SpacingProperty, "GapGroup");

        var titleBox = new TextBox();
        titleBox.Bind(TextBox.TextProperty, TwoWay("Title"));
        Localize(titleBox, TextBox.WatermarkProperty, "AgendaTitleHint");
        form.Children.Add(CreateSection(CreateLabel("Title", false), titleBox));

        var datePicker = new MinimalDatePicker
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetColumn(datePicker, 0);
        datePicker.Bind(MinimalDatePicker.SelectedDateProperty, TwoWay("AgendaDate"));
        // A local value here takes precedence over any margin a style would give the picker.
        datePicker.Margin = new Thickness(0);

        var timePicker = new TimePicker();
        Grid.SetColumn(timePicker, 1);
        timePicker.Bind(TimePicker.SelectedTimeProperty, TwoWay("AgendaTime"));
        timePicker.VerticalAlignment = VerticalAlignment.Center;
        timePicker.HorizontalAlignment = HorizontalAlignment.Left;
        SetResource(timePicker, MarginProperty, "GapDefaultLeft");

        // The date picker fills the star column, and the time picker keeps its natural width in
        // the Auto column.
        var dateTimeGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        dateTimeGrid.Children.Add(datePicker);
        dateTimeGrid.Children.Add(timePicker);
        form.Children.Add(CreateSection(CreateLabel("DateAndTime", true), dateTimeGrid));

        // A TimePicker edits the duration. Turning off seconds and forcing the 24-hour clock shows
        // a value of 13 hours as 13:00 rather than 1:00 PM.
        var durationPicker = new TimePicker();
        durationPicker.Bind(TimePicker.SelectedTimeProperty, TwoWay("Duration"));
        durationPicker.HorizontalAlignment = HorizontalAlignment.Left;
        durationPicker.VerticalAlignment = VerticalAlignment.Center;
        durationPicker.UseSeconds = false;
        durationPicker.ClockIdentifier = "24HourClock";
        form.Children.Add(CreateSection(CreateLabel("Duration", true), durationPicker));

        var locationBox = new TextBox();
        locationBox.Bind(TextBox.TextProperty, TwoWay("Location"));
        Localize(locationBox, TextBox.WatermarkProperty, "AgendaLocationHint");
        form.Children.Add(CreateSection(CreateLabel("AgendaLocation", false), locationBox));

        form.Children.Add(CreateSection(
            CreateLabel("AgendaReminder", false),
            CreateComboBox("ReminderLeads", "Reminder", CreateReminderLeadTemplate())));

        form.Children.Add(CreateSection(
            CreateLabel("SelectAgendaType", true),
            CreateComboBox("AgendaTypes", "SelectedAgendaType", CreateAgendaTypeTemplate())));

        form.Children.Add(CreateClientSelection(nameScope));

        var carrierPicker = new CarrierPicker { Kinds = "promotion,listing,project" };
        carrierPicker.Bind(CarrierPicker.SelectedCarrierProperty, TwoWay("SelectedCarrier"));
        Localize(carrierPicker, CarrierPicker.WatermarkProperty, "SearchHere");
        var carrierSection = CreateSection(CreateLabel("Carrier", true), carrierPicker);
        // The carrier section is shown only while IsShowProjectSelection is true.
        carrierSection.Bind(IsVisibleProperty, new Binding("IsShowProjectSelection"));
        form.Children.Add(carrierSection);

        var entityTypeSection = CreateSection(
            CreateLabel("SelectEntityType", true),
            CreateComboBox("ProjectEntityTypes", "SelectedProjectEntity", CreateProjectEntityTypeTemplate()));
        // The entity-type combo box drives the three entity sections below. Each of those compares
        // SelectedProjectEntity with its own ProjectEntityType.
        entityTypeSection.Bind(IsVisibleProperty, new Binding("IsShowEntitySelection"));
        form.Children.Add(entityTypeSection);

        form.Children.Add(CreateEntitySection(ProjectEntityType.Apartment, "SelectApartment", "Apartments", "SelectedApartment"));
        form.Children.Add(CreateEntitySection(ProjectEntityType.Local, "SelectLocal", "Locals", "SelectedLocal"));
        form.Children.Add(CreateEntitySection(ProjectEntityType.Parking, "SelectParking", "Parkings", "SelectedParking"));

        // Two labels with opposite visibility bindings share one section. The "!" path negates
        // IsDescriptionMandatory, so only one label is shown and the required marker follows that
        // flag.
        var optionalDescriptionLabel = CreateLabel("Description", false);
        optionalDescriptionLabel.Bind(IsVisibleProperty, new Binding("!IsDescriptionMandatory"));

        var mandatoryDescriptionLabel = CreateLabel("Description", true);
        mandatoryDescriptionLabel.Bind(IsVisibleProperty, new Binding("IsDescriptionMandatory"));

        var descriptionBox = new TextBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Height = 72,
            VerticalAlignment = VerticalAlignment.Stretch,
            AcceptsReturn = true
        };
        descriptionBox.Bind(TextBox.TextProperty, new Binding("Description"));
        Localize(descriptionBox, TextBox.WatermarkProperty, "Description");

        // Three children are passed here, unlike the two-child sections above, so both labels are
        // stacked ahead of the text box.
        form.Children.Add(CreateSection(optionalDescriptionLabel, mandatoryDescriptionLabel, descriptionBox));
        return form;
    }

    /// <summary>
    /// The placeholder and the selected client's name share column 0 with opposite bindings on
    /// IsThereSelectedClient, so exactly one of them is visible. The arrow icon stays in the Auto
    /// column.
    /// </summary>
    private StackPanel CreateClientSelection(NameScope nameScope)
    {
        var placeholder = new TextBlock();
        Grid.SetColumn(placeholder, 0);
        placeholder.Classes.Add("Field");
        placeholder.VerticalAlignment = VerticalAlignment.Center;
        Localize(placeholder, TextBlock.TextProperty, "SelectClient");
        BindResource(placeholder, TextBlock.ForegroundProperty, "GrayForegroundBrush");
        placeholder.Bind(IsVisibleProperty, new Binding("!IsThereSelectedClient"));

        var selectedClientName = new TextBlock();
        Grid.SetColumn(selectedClientName, 0);
        selectedClientName.Classes.Add("Field");
        selectedClientName.VerticalAlignment = VerticalAlignment.Center;
        selectedClientName.Bind(TextBlock.TextProperty, new Binding("SelectedClient.FullName"));
        selectedClientName.Bind(IsVisibleProperty, new Binding("IsThereSelectedClient"));

        var arrow = new Viewbox
        {
            Height = 8,
            VerticalAlignment = VerticalAlignment.Center,
            Child = CreateIcon("SmallArrowDownIcon", "GrayBrush")
        };
        Grid.SetColumn(arrow, 1);

        var toggleContent = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Background = Brushes.Transparent
        };
        toggleContent.Children.Add(placeholder);
        toggleContent.Children.Add(selectedClientName);
        toggleContent.Children.Add(arrow);

        // The name is registered in the scope passed from InitializeComponent, so this button can
        // be found by name once the scope is attached to the control.
        var clientsToggleButton = new ToggleButton { Name = "ClientsToggleButton" };
        nameScope.Register("ClientsToggleButton", clientsToggleButton);
        SetResource(clientsToggleButton, TemplatedControl.CornerRadiusProperty, "CornerRadiusControl");
        BindResource(clientsToggleButton, TemplatedControl.BorderBrushProperty, "DefaultBorderBrush");
        clientsToggleButton.Background = Brushes.Transparent;
        SetResource(clientsToggleButton, TemplatedControl.BorderThicknessProperty, "BorderThin");
        clientsToggleButton.HorizontalAlignment = HorizontalAlignment.Stretch;
        SetResource(clientsToggleButton, TemplatedControl.PaddingProperty, "PaddingNotionSelect");
        clientsToggleButton.Margin = new Thickness(0);
        clientsToggleButton.Height = 40;
        clientsToggleButton.Classes.Add("HasLightDarkHoverWithNoScale");
        BindResource(clientsToggleButton, TemplatedControl.ForegroundProperty, "BlackCloseToBlueBrush");
        // The two-way bindings form a chain from the view model to the toggle to the popup. When
        // light dismiss closes the popup, IsChecked becomes false, which writes false back to
        // IsClientPopupOpen. Setting that flag in the view model opens or closes the popup through
        // the toggle.
        clientsToggleButton.Bind(ToggleButton.IsCheckedProperty, TwoWay("IsClientPopupOpen"));
        clientsToggleButton.Content = toggleContent;

        // The popup opens under the toggle, aligned to its left edge. MaxHeight caps it at 300, so
        // a long result list scrolls inside the popup's star row.
        var clientsPopup = new Popup
        {
            Placement = PlacementMode.BottomEdgeAlignedLeft,
            IsLightDismissEnabled = true,
            PlacementTarget = clientsToggleButton,
            MaxHeight = 300
        };
        clientsPopup.Bind(Popup.IsOpenProperty, new Binding("IsChecked")
        {
            Source = clientsToggleButton,
            Mode = BindingMode.TwoWay
        });
        clientsPopup.Child = CreateClientPopupContent();

        var clientPicker = new Grid();
        clientPicker.Children.Add(clientsToggleButton);
        clientPicker.Children.Add(clientsPopup);

        var section = CreateSection(CreateLabel("SelectClient", true), clientPicker);
        section.Bind(IsVisibleProperty, new Binding("IsShowClientSelection"));
        return section;
    }

    /// <summary>
    /// The content is a three-row grid: the search bar (Auto), the scrolling results (star) and the
    /// add-client button (Auto). Under the popup's MaxHeight, the results row absorbs whatever
    /// height is left.
    /// </summary>
    private Border CreateClientPopupContent()
    {
        // The search icon, the loading indicator and the text box share one grid cell. A ZIndex of
        // 100 keeps both icons above the text box, even though the text box is added after them.
        var searchIcon = new Viewbox
        {
            Height = 16,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            ZIndex = 100,
            Child = CreateIcon("SearchIcon", "GrayForegroundBrush2")
        };
        SetResource(searchIcon, MarginProperty, "GapComfortableLeft");

        var searchingIndicator = new Viewbox
        {
            Height = 15,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            ZIndex = 100
        };
        // The loading indicator is visible only while IsClientSearching is true.
        searchingIndicator.Bind(IsVisibleProperty, new Binding("IsClientSearching"));
        searchingIndicator.Classes.Add("CircularRotateLoading");
        SetResource(searchingIndicator, MarginProperty, "GapComfortableRight");

        var searchBox = new TextBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        searchBox.Bind(TextBox.TextProperty, new Binding("SearchClientText"));
        searchBox.Classes.Add("HasIconOnLeftAndRight");
        Localize(searchBox, TextBox.WatermarkProperty, "SearchHere");

        var searchBar = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(4, 4, 4, 8)
        };
        Grid.SetRow(searchBar, 0);
        searchBar.Children.Add(searchIcon);
        searchBar.Children.Add(searchingIndicator);
        searchBar.Children.Add(searchBox);

        var clientsList = new ItemsControl
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemsPanel = CreateSearchedClientsPanelTemplate(),
            ItemTemplate = CreateSearchedClientTemplate()
        };
        // The results list is bound to SearchedClients and lays out with this method's panel and
        // item templates.
        clientsList.Bind(ItemsControl.ItemsSourceProperty, new Binding("SearchedClients"));

        var clientsScrollViewer = new ScrollViewer
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = clientsList
        };
        Grid.SetRow(clientsScrollViewer, 1);
        SetResource(clientsScrollViewer, MarginProperty, "GapGroupBottom");

        var addClientText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Localize(addClientText, TextBlock.TextProperty, "AddClient");
        addClientText.Classes.Add("BodyStrong");
        BindResource(addClientText, TextBlock.ForegroundProperty, "BlueBrush");

        var addClientContent = new StackPanel { Orientation = Orientation.Horizontal };
        SetResource(addClientContent, StackPanel.SpacingProperty, "GapDefault");
        addClientContent.Children.Add(new Viewbox
        {
            Height = 15,
            VerticalAlignment = VerticalAlignment.Center,
            Child = CreateIcon("AddIcon", "BlueBrush")
        });
        addClientContent.Children.Add(addClientText);

        var addClientButton = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(0),
            HorizontalAlignment = HorizontalAlignment.Center,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Content = addClientContent
        };
        Grid.SetRow(addClientButton, 2);
        SetResource(addClientButton, MarginProperty, "GapDefaultBottom");
        addClientButton.Bind(Button.CommandProperty, new Binding("OpenAddClientViewCommand"));

        var popupGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };
        SetResource(popupGrid, MarginProperty, "GapTightY");
        popupGrid.Children.Add(searchBar);
        popupGrid.Children.Add(clientsScrollViewer);
        popupGrid.Children.Add(addClientButton);

        // The popup has a fixed width of 400 whatever the toggle's width.
        var popupBorder = new Border
        {
            Width = 400,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Child = popupGrid
        };
        SetResource(popupBorder, Border.CornerRadiusProperty, "CornerRadiusSurface");
        BindResource(popupBorder, Border.BackgroundProperty, "AppCardBrush");
        SetResource(popupBorder, Border.BorderThicknessProperty, "BorderThin");
        BindResource(popupBorder, Border.BorderBrushProperty, "DefaultBorderBrush");
        return popupBorder;
    }

    /// <summary>
    /// This builds one entity picker section. labelKey is the localization key for the label,
    /// itemsPath is bound one-way as the picker's items, and selectedPath is bound two-way as its
    /// selection.
    /// </summary>
    private static StackPanel CreateEntitySection(ProjectEntityType entityType, string labelKey, string itemsPath, string selectedPath)
    {
        var picker = new EntityPicker { HorizontalAlignment = HorizontalAlignment.Stretch };
        Localize(picker, EntityPicker.WatermarkProperty, "SearchHere");
        picker.Bind(EntityPicker.ItemsSourceProperty, new Binding(itemsPath));
        picker.Bind(EntityPicker.SelectedItemProperty, TwoWay(selectedPath));

        var section = CreateSection(CreateLabel(labelKey, true), picker);
        // Visibility comes from the EqualityConverter resource applied to SelectedProjectEntity,
        // with this section's entity type as the parameter. If the key is missing or the resource
        // is not an IValueConverter, Converter is null.
        section.Bind(IsVisibleProperty, new Binding("SelectedProjectEntity")
        {
            Converter = FindStaticResource("EqualityConverter") as IValueConverter,
            ConverterParameter = entityType
        });
        return section;
    }

    /// <summary>
    /// The banner is centered and bottom-aligned in the form's row, so its width fits the message
    /// text. Whether it shows depends only on IsShowSaveError.
    /// </summary>
    private static Border CreateSaveError()
    {
        // The background tint has an opacity of 0.06, while the text uses RedBrush3 at full
        // strength.
        var errorBackground = new SolidColorBrush { Opacity = 0.06 };
        errorBackground.Bind(SolidColorBrush.ColorProperty, new Binding("Color")
        {
            Source = new DynamicResourceExtension("RedBrush3")
        });

        var errorText = new TextBlock
        {
            TextWrapping = TextWrapping.WrapWithOverflow,
            HorizontalAlignment = HorizontalAlignment.Center,
            TextAlignment = TextAlignment.Center
        };
        errorText.Classes.Add("BodyStrong");
        BindResource(errorText, TextBlock.ForegroundProperty, "RedBrush3");
        errorText.Bind(TextBlock.TextProperty, new Binding("SaveErrorText"));
        SetResource(errorText, MarginProperty, "GapGroupXTightY");

        var saveError = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(16, 0, 16, 16),
            Background = errorBackground,
            Child = errorText
        };
        Grid.SetRow(saveError, 0);
        saveError.Bind(IsVisibleProperty, new Binding("IsShowSaveError"));
        SetResource(saveError, Border.CornerRadiusProperty, "CornerRadiusSurface");
        return saveError;
    }

    /// <summary>
    /// The footer occupies body row 1, below the form and the banner. Its primary action runs
    /// SaveCommand and its cancel action runs CloseCommand.
    /// </summary>
    private static EditorFooter CreateFooter()
    {
        var footer = new EditorFooter();
        Grid.SetRow(footer, 1);
        SetResource(footer, MarginProperty, "GapTightLeft");
        Localize(footer, EditorFooter.PrimaryTextProperty, "Save");
        footer.Bind(EditorFooter.PrimaryCommandProperty, new Binding("SaveCommand"));
        footer.Bind(EditorFooter.CancelCommandProperty, new Binding("CloseCommand"));
        return footer;
    }

    private static Border CreateScrim()
    {
        // Only the left corners are rounded (6, 0, 0, 6).
        var scrim = new Border
        {
            CornerRadius = new CornerRadius(6, 0, 0, 6),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        BindResource(scrim, Border.BackgroundProperty, "ModalScrimBrush");
        scrim.Bind(IsVisibleProperty, new Binding("IsFreezeMainWindow"));

        var focusBehavior = new FocusOnConditionBehavior();
        // A behaviour has no data context of its own: it follows the scrim's visibility, which is
        // bound to IsFreezeMainWindow above.
        focusBehavior.Bind(FocusOnConditionBehavior.IsFocusedProperty, scrim.GetObservable(IsVisibleProperty));
        // Attaching the behaviour through Interaction ties it to the scrim, so it acts on the
        // scrim itself.
        Interaction.GetBehaviors(scrim).Add(focusBehavior);
        return scrim;
    }

    /// <summary>
    /// The hosted view model comes from AddClientVm, and the panel's open state follows
    /// IsOpenAddClientView.
    /// </summary>
    private static SlidingFlyoutPanel CreateAddClientFlyout()
    {
        var addClientHost = new ModuleViewHost();
        addClientHost.Bind(ModuleViewHost.ViewModelProperty, new Binding("AddClientVm"));

        var addClientFlyout = new SlidingFlyoutPanel
        {
            Direction = SlideDirection.Right,
            VerticalAlignment = VerticalAlignment.Bottom,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = addClientHost
        };
        addClientFlyout.Bind(SlidingFlyoutPanel.IsOpenProperty, new Binding("IsOpenAddClientView"));
        return addClientFlyout;
    }

    /// <summary>
    /// The arguments are stacked in order with GapTight spacing. Callers pass a label first and
    /// then the input, or two labels and then the input.
    /// </summary>
    private static StackPanel CreateSection(params Control[] children)
    {
        var section = new StackPanel();
        SetResource(section, StackPanel.SpacingProperty, "GapTight");
        section.Children.AddRange(children);
        return section;
    }

    /// <summary>
    /// The label is built from inlines: a localized run, then, for required fields, a space run and
    /// a red "*" run. For example, ("Duration", true) yields the runs [Duration][ ][*].
    /// </summary>
    private static TextBlock CreateLabel(string textKey, bool isRequired)
    {
        var label = new TextBlock();

        var text = new Run();
        Localize(text, Run.TextProperty, textKey);
        label.Inlines!.Add(text);

        if (isRequired)
        {
            label.Inlines.Add(" ");
            var requiredMarker = new Run { Text = "*" };
            BindResource(requiredMarker, TextElement.ForegroundProperty, "RedBrush2");
            label.Inlines.Add(requiredMarker);
        }

        return label;
    }

    /// <summary>
    /// ItemsSource is bound one-way and the selection two-way. The template is assigned directly
    /// rather than bound.
    /// </summary>
    private static ComboBox CreateComboBox(string itemsPath, string selectedPath, IDataTemplate itemTemplate)
    {
        var comboBox = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        comboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
        comboBox.Bind(SelectingItemsControl.SelectedItemProperty, TwoWay(selectedPath));
        comboBox.ItemTemplate = itemTemplate;
        return comboBox;
    }

    /// <summary>
    /// The geometry is copied from the resource once via SetResource, and Uniform stretch lets the
    /// surrounding Viewbox scale it. When fillKey is null, this method sets no Fill.
    /// </summary>
    private static Path CreateIcon(string dataKey, string? fillKey = null)
    {
        var icon = new Path();
        SetResource(icon, Path.DataProperty, dataKey);
        icon.Stretch = Stretch.Uniform;
        if (fillKey != null)
        {
            BindResource(icon, Shape.FillProperty, fillKey);
        }

        return icon;
    }

    private static Binding TwoWay(string path) => new Binding(path) { Mode = BindingMode.TwoWay };

    /// <summary>
    /// Only application-level resources are searched, not the control's own tree. The result is
    /// null when there is no current Application or the key is not found.
    /// </summary>
    private static object? FindStaticResource(string key) =>
        Application.Current is { } application && application.TryFindResource(key, out var value) ? value : null;

    /// <summary>
    /// A missing key, or a resource whose value is null, leaves the property untouched instead of
    /// throwing. The value is read once, so later resource changes are not picked up.
    /// </summary>
    private static void SetResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        if (FindStaticResource(key) is { } value)
        {
            target.SetValue(property, value);
        }
    }

    /// <summary>
    /// Unlike SetResource, this resolves through the element's own resource lookup and pushes new
    /// values whenever that resource changes.
    /// </summary>
    private static void BindResource(StyledElement target, AvaloniaProperty property, string key) =>
        target.Bind(property, target.GetResourceObservable(key));

    private static void Localize(AvaloniaObject target, AvaloniaProperty property, string key) =>
        Localize(target, property, new LanguageLocalizeExtension(key));

    /// <summary>
    /// The extension is given a target provider describing the object and property. If it returns a
    /// binding, that binding is applied; any other value is set directly.
    /// </summary>
    private static void Localize(AvaloniaObject target, AvaloniaProperty property, LanguageLocalizeExtension extension)
    {
        var value = extension.ProvideValue(new ValueTargetProvider(target, property));
        if (value is IBinding binding)
        {
            target.Bind(property, binding);
        }
        else
        {
            target.SetValue(property, value);
        }
    }

    /// <summary>
    /// This is the minimal service provider the localization extension receives. It answers only
    /// requests for IProvideValueTarget and returns null for any other service type.
    /// </summary>
    private sealed class ValueTargetProvider : IServiceProvider, IProvideValueTarget
    {
        public ValueTargetProvider(object targetObject, object targetProperty)
        {
            TargetObject = targetObject;
            TargetProperty = targetProperty;
        }

        public object TargetObject { get; }

        public object TargetProperty { get; }

        public object? GetService(Type serviceType) =>
            serviceType == typeof(IProvideValueTarget) ? this : null;
    }
}
