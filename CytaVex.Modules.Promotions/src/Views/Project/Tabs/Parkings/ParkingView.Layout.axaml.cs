/*
 * Builds the whole parking detail view in code. InitializeComponent stacks a focus helper, a
 * three-row main grid (header, one-pixel separator, scrolling body with footer), a scrim, four
 * bottom sliding flyouts and a save error banner in one root grid, then attaches a name scope.
 * Controls take their data, visibility, editing state and open flyouts from view-model paths bound
 * against the inherited DataContext. Static resources are read once at build time through
 * FindStaticResource, while dynamic resources stay bound and follow resource changes. Small
 * factory helpers keep the repeated label, amount and button patterns consistent.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using Avalonia.Xaml.Interactivity;
using CytaVex.Apps.MVVM.Behaviors;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Parkings;
using CytaVex.Modules.Promotions.Views.Project.Others;
using CytaVex.Modules.Promotions.Views.Project.Sections;
using CytaVex.Projects;
using Path = Avalonia.Controls.Shapes.Path;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Parkings;

/// <summary>
/// Vue du détail d'un parking : nom et statut, actions d'en-tête, paiements,
/// échéancier, galerie, activité et panneaux coulissants associés.
/// </summary>
public partial class ParkingView : ReactiveUserControl<ParkingViewModel>
{
    /// <summary>
    /// Child order matters. The root grid has no rows or columns, so every child shares one cell
    /// and each later child draws over the earlier ones: the scrim covers the content, the flyouts
    /// cover the scrim and the error banner sits on top. The main grid carries IsViewing or
    /// IsEditing as a class, following IsEditing. The added style sets the content of disabled
    /// toggle buttons to 0.75 opacity, which dims the status badge whenever IsEditing is false. The
    /// two names are registered as their controls are created, and the scope is attached and
    /// completed only at the end.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        SetStaticResource(this, WidthProperty, "PanelWidthWide");
        VerticalAlignment = VerticalAlignment.Stretch;
        Styles.Add(new Style(x => x.OfType<ToggleButton>().Class(":disabled").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(OpacityProperty, 0.75) }
        });

        var rootGrid = new Grid();
        Content = rootGrid;

        var focusHelper = new Border
        {
            Name = "FocusHelper",
            Background = Brushes.Transparent,
            Focusable = true,
            IsHitTestVisible = false
        };
        nameScope.Register("FocusHelper", focusHelper);
        rootGrid.Children.Add(focusHelper);

        var mainGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,1,*") };
        mainGrid.BindClass("IsViewing", new Binding("!IsEditing"), null);
        mainGrid.BindClass("IsEditing", new Binding("IsEditing"), null);
        rootGrid.Children.Add(mainGrid);

        mainGrid.Children.Add(BuildHeader(nameScope));
        mainGrid.Children.Add(BuildSeparator());
        mainGrid.Children.Add(BuildBody());

        rootGrid.Children.Add(BuildScrim());

        var addClientHost = new ModuleViewHost();
        addClientHost.Bind(ModuleViewHost.ViewModelProperty, new Binding("AddClientSliderVm"));
        rootGrid.Children.Add(BuildFlyout("IsOpenAddClient", addClientHost));

        var addPaymentAppointmentView = new AddPaymentAppointmentView();
        addPaymentAppointmentView.Bind(DataContextProperty, new Binding("AddPaymentAppointmentVm"));
        rootGrid.Children.Add(BuildFlyout("IsOpenAddMorePaymentAppointments", addPaymentAppointmentView));

        var cancelParkingView = new CancelEntityView();
        cancelParkingView.Bind(DataContextProperty, new Binding("CancelParkingVm"));
        rootGrid.Children.Add(BuildFlyout("IsOpenCancelParking", cancelParkingView));

        var confirmSliderView = new ConfirmSliderView { CornerRadius = new CornerRadius(6, 6, 0, 0) };
        confirmSliderView.Bind(DataContextProperty, new Binding("ConfirmSliderVm"));
        rootGrid.Children.Add(BuildFlyout("IsOpenConfirmView", confirmSliderView));

        var saveErrorBanner = new SaveErrorBanner();
        Grid.SetRowSpan(saveErrorBanner, 99);
        Grid.SetColumnSpan(saveErrorBanner, 99);
        rootGrid.Children.Add(saveErrorBanner);

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    private Grid BuildHeader(NameScope nameScope)
    {
        // The "*,Auto" columns let the title area take whatever width the action buttons leave.
        var header = new Grid
        {
            Height = 64,
            Background = Brushes.Transparent,
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetRow(header, 0);
        SetStaticResource(header, MarginProperty, "GapGroupX");

        var titleStack = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(titleStack, 0);
        SetStaticResource(titleStack, StackPanel.SpacingProperty, "GapDefault");
        header.Children.Add(titleStack);

        // The name label and its title-styled text box sit in a tight stack, so the label stays
        // directly above the editable name.
        var nameStack = TightStack();
        nameStack.Children.Add(LocalizedText("Meta", "ParkingName"));
        var nameTextBox = new TextBox { Width = 170 };
        nameTextBox.Bind(TextBox.TextProperty, new Binding("Name"));
        nameTextBox.Classes.Add("Title");
        nameStack.Children.Add(nameTextBox);
        titleStack.Children.Add(nameStack);

        // The status selector sits beside the name in the same horizontal stack and uses the name
        // scope passed in to register its toggle.
        titleStack.Children.Add(BuildStatusSelector(nameScope));

        var actionsStack = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(actionsStack, 1);
        SetStaticResource(actionsStack, StackPanel.SpacingProperty, "GapDefault");
        header.Children.Add(actionsStack);

        // The quote button shows only while CanQuote is true, and the contract print button shows
        // only while IsThereSelectedClient is true.
        actionsStack.Children.Add(IconButton("HeaderAction", "CanQuote", "NewQuoteCommand", "QuoteNew", "DocumentFileIcon", 16));
        actionsStack.Children.Add(IconButton("HeaderAction", "IsThereSelectedClient", "PrintContractCommand", "ReservationContract", "PrintUnfilledIcon", 16));

        // The cancel-reservation action goes into the overflow menu rather than the visible row.
        // It appears only while IsSoldOrReserved is true.
        var cancelAction = new ToolbarAction();
        SetStaticResource(cancelAction, ToolbarAction.IconProperty, "CancelIcon");
        cancelAction.Bind(IsVisibleProperty, new Binding("IsSoldOrReserved"));
        cancelAction.Bind(ToolbarAction.CommandProperty, new Binding("CancelCommand"));
        SetLocalized(cancelAction, ToolbarAction.TextProperty, new LanguageLocalizeExtension("CancelReservation"));
        var overflowActions = new StackPanel { Spacing = 0 };
        overflowActions.Children.Add(cancelAction);
        actionsStack.Children.Add(new ToolbarOverflow
        {
            VerticalAlignment = VerticalAlignment.Center,
            Actions = overflowActions
        });

        // A null visibility path leaves the close button without a visibility binding. Its
        // 12-pixel icon is smaller than the 16-pixel header actions.
        actionsStack.Children.Add(IconButton("PanelClose", null, "ClosePageCommand", "Close", "CloseIcon", 12));

        return header;
    }

    /// <summary>
    /// The toggle and the popup are linked in both directions. The toggle's IsChecked binds two-way
    /// to IsStatusToggleOpen, and the popup's IsOpen binds two-way to that IsChecked. A
    /// light-dismiss click outside the popup therefore unchecks the toggle and writes false back to
    /// the view model, while setting the view-model flag opens or closes the popup.
    /// </summary>
    private Grid BuildStatusSelector(NameScope nameScope)
    {
        var statusGrid = new Grid();

        var statusToggleButton = new ToggleButton
        {
            Name = "StatusToggleButton",
            Background = Brushes.Transparent,
            VerticalAlignment = VerticalAlignment.Center
        };
        nameScope.Register("StatusToggleButton", statusToggleButton);
        // Binding IsEnabled to IsEditing lets the user open the status list only in edit mode. The
        // popup is also hidden when not editing.
        statusToggleButton.Bind(IsEnabledProperty, new Binding("IsEditing"));
        statusToggleButton.Classes.Add("HasNoScale");
        statusToggleButton.Classes.Add("NoPadding");
        statusToggleButton.Bind(ToggleButton.IsCheckedProperty, new Binding("IsStatusToggleOpen") { Mode = BindingMode.TwoWay });
        statusGrid.Children.Add(statusToggleButton);

        var statusBadge = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 26
        };
        SetStaticResource(statusBadge, Border.CornerRadiusProperty, "CornerRadiusControl");
        // An empty suffix gives the badge the classes IsAll, IsAvailable, IsBooked and IsSold. The
        // dot below gets the same names ending in "ForDot", so styles can colour the badge
        // background and the dot differently for the same status.
        BindStatusClasses(statusBadge, string.Empty);
        statusToggleButton.Content = statusBadge;

        var badgeContent = new StackPanel { Orientation = Orientation.Horizontal };
        SetStaticResource(badgeContent, MarginProperty, "GapComfortableX");
        statusBadge.Child = badgeContent;

        var statusDot = new Border
        {
            Height = 7,
            Width = 7,
            Opacity = 0.9,
            VerticalAlignment = VerticalAlignment.Center
        };
        SetStaticResource(statusDot, Border.CornerRadiusProperty, "CornerRadiusCircle");
        SetStaticResource(statusDot, MarginProperty, "GapDefaultRight");
        BindStatusClasses(statusDot, "ForDot");
        badgeContent.Children.Add(statusDot);

        var statusText = new TextBlock
        {
            Margin = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        statusText.Classes.Add("BodyStrong");
        // The localization key here is itself the bound Status value, so the badge text follows
        // the status.
        SetLocalized(statusText, TextBlock.TextProperty, new LanguageLocalizeExtension(new Binding("Status")));
        badgeContent.Children.Add(statusText);

        // The popup is anchored under the toggle's bottom-left edge, and light dismiss closes it
        // on an outside click.
        var statusPopup = new Popup
        {
            Placement = PlacementMode.BottomEdgeAlignedLeft,
            IsLightDismissEnabled = true,
            PlacementTarget = statusToggleButton
        };
        statusPopup.Bind(IsVisibleProperty, new Binding("IsEditing"));
        statusPopup.Bind(Popup.IsOpenProperty, new Binding("IsChecked") { Source = statusToggleButton, Mode = BindingMode.TwoWay });
        statusGrid.Children.Add(statusPopup);

        var popupBorder = new Border { ClipToBounds = true };
        BindDynamicResource(popupBorder, Border.BackgroundProperty, "AppCardBrush");
        SetStaticResource(popupBorder, Border.CornerRadiusProperty, "CornerRadiusSurface");
        statusPopup.Child = popupBorder;

        var statusItems = new ItemsControl
        {
            ItemsPanel = StatusItemsPanel,
            ItemTemplate = StatusItemTemplate
        };
        // StatusTypes supplies the choices shown inside the popup.
        statusItems.Bind(ItemsControl.ItemsSourceProperty, new Binding("StatusTypes"));
        popupBorder.Child = statusItems;

        return statusGrid;
    }

    private Border BuildSeparator()
    {
        var separator = new Border
        {
            Height = 1,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        // Row 1 of the main grid is defined as exactly one pixel high, which matches this line's
        // height.
        Grid.SetRow(separator, 1);
        BindDynamicResource(separator, Border.BackgroundProperty, "DefaultSepartorBrush");
        SetStaticResource(separator, MarginProperty, "GapGroupBottom");
        return separator;
    }

    private Grid BuildBody()
    {
        var body = new Grid
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            RowDefinitions = new RowDefinitions("*,Auto"),
            Margin = new Thickness(4, 0, 0, 4)
        };
        // Row 2 is the star row, so the body takes all the height left after the header and
        // separator.
        Grid.SetRow(body, 2);

        var contentGrid = new Grid
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetRow(contentGrid, 0);
        SetStaticResource(contentGrid, MarginProperty, "GapComfortableBottom");
        body.Children.Add(contentGrid);

        var scrollViewer = new ScrollViewer
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        scrollViewer.Classes.Add("SmallBarAndPadding");
        // MaxHeight follows the height of the nearest Grid ancestor, the content grid that
        // directly holds this viewer. This caps the viewer to the space the star row gives, so
        // long sections scroll vertically instead of growing past it. Horizontal scrolling is
        // disabled, so content must wrap to the panel width.
        scrollViewer.Bind(MaxHeightProperty, new Binding("Bounds.Height")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Grid) }
        });
        contentGrid.Children.Add(scrollViewer);

        var sections = TightStack();
        sections.VerticalAlignment = VerticalAlignment.Stretch;
        sections.HorizontalAlignment = HorizontalAlignment.Stretch;
        scrollViewer.Content = sections;

        // Sections appear top to bottom in the order added: client, payments, schedule, gallery,
        // activity.
        sections.Children.Add(new ClientSection());
        sections.Children.Add(BuildPaymentsExpander());
        sections.Children.Add(new SchedulePaymentsSection());
        sections.Children.Add(new GallerySection());

        // The activity content is hosted from ActivityVm and wrapped in an expander with a
        // localized header.
        var activityHost = new ModuleViewHost();
        activityHost.Bind(ModuleViewHost.ViewModelProperty, new Binding("ActivityVm"));
        var activityExpander = new Expander
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = activityHost
        };
        SetLocalized(activityExpander, HeaderedContentControl.HeaderProperty, new LanguageLocalizeExtension("Activity"));
        sections.Children.Add(activityExpander);

        // The footer sits in the body's Auto row below the scrolled area, so the buttons stay
        // visible while the sections scroll.
        body.Children.Add(BuildFooter());

        return body;
    }

    private Expander BuildPaymentsExpander()
    {
        var paymentsStack = new StackPanel();
        SetStaticResource(paymentsStack, StackPanel.SpacingProperty, "GapGroup");

        var paymentsExpander = new Expander
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = paymentsStack
        };
        SetLocalized(paymentsExpander, HeaderedContentControl.HeaderProperty, new LanguageLocalizeExtension("Payments"));

        var priceStack = TightStack();
        priceStack.Children.Add(LocalizedText("SmallHeader", "Price"));
        var priceTextBox = new TextBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        priceTextBox.Classes.Add("CurrencyTextBox");
        // The numeric filter limits typing to decimal input before the text reaches the binding.
        TextInputFilterBehavior.SetNumericType(priceTextBox, NumericType.Decimal);
        TextInputFilterBehavior.SetEnableNumericInputFilter(priceTextBox, true);
        // The two-way binding uses CulturedNumberConverter and updates only on LostFocus, so
        // TotalPrice is written once the user leaves the field, not on every keystroke. If the
        // resource is missing or is not a converter, "as" gives null and the binding runs without
        // conversion.
        priceTextBox.Bind(TextBox.TextProperty, new Binding("TotalPrice")
        {
            Converter = FindStaticResource("CulturedNumberConverter") as IValueConverter,
            UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
            Mode = BindingMode.TwoWay
        });
        // The "!" path negates IsEditing, so the price is editable only in edit mode.
        priceTextBox.Bind(TextBox.IsReadOnlyProperty, new Binding("!IsEditing"));
        priceStack.Children.Add(priceTextBox);
        paymentsStack.Children.Add(priceStack);

        // Two equal columns with a 12-pixel gutter hold the reference price on the left and the
        // negotiation on the right.
        var referenceGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,12,*") };
        paymentsStack.Children.Add(referenceGrid);

        var referenceStack = TightStack();
        Grid.SetColumn(referenceStack, 0);
        referenceStack.Children.Add(LocalizedText("SmallHeader", "ReferencePrice"));
        var referencePriceTextBox = new TextBox
        {
            IsReadOnly = true,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        referencePriceTextBox.Bind(TextBox.TextProperty, CurrencyBinding("ReferencePrice"));
        // HasReferencePrice decides which of the read-only currency box and the wrapped gray hint
        // is visible.
        referencePriceTextBox.Bind(IsVisibleProperty, new Binding("HasReferencePrice"));
        referenceStack.Children.Add(referencePriceTextBox);
        var noReferencePriceHint = LocalizedText("Meta", "NoReferencePriceHint");
        noReferencePriceHint.TextWrapping = TextWrapping.Wrap;
        noReferencePriceHint.Bind(IsVisibleProperty, new Binding("!HasReferencePrice"));
        BindDynamicResource(noReferencePriceHint, TextBlock.ForegroundProperty, "GrayBrush");
        referenceStack.Children.Add(noReferencePriceHint);
        referenceGrid.Children.Add(referenceStack);

        var negociationStack = TightStack();
        Grid.SetColumn(negociationStack, 2);
        // The negotiation column hides along with the reference price, leaving the right half
        // empty.
        negociationStack.Bind(IsVisibleProperty, new Binding("HasReferencePrice"));
        negociationStack.Children.Add(GrayHeader("Negociation"));
        negociationStack.Children.Add(ValueText(new Binding("NegociationText"), "BlueBlackBrush"));
        referenceGrid.Children.Add(negociationStack);

        // Only three cells of this 2×2 grid are filled; row 1, column 1 stays empty.
        var totalsGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            RowDefinitions = new RowDefinitions("*,*")
        };
        SetStaticResource(totalsGrid, MarginProperty, "GapTightTop");
        // The payment total is green, the rest to pay is red, and the total price uses a null
        // brush key, so it keeps the default foreground.
        totalsGrid.Children.Add(AmountCell(0, 0, "TotalPayment", "TotalPaymentAmount", "GreenBrush3"));
        totalsGrid.Children.Add(AmountCell(0, 1, "TotalPrice", "TotalPrice", null));
        totalsGrid.Children.Add(AmountCell(1, 0, "RestOfPayments", "RestOfPayment", "RedBrush3"));
        paymentsStack.Children.Add(totalsGrid);

        return paymentsExpander;
    }

    private StackPanel BuildFooter()
    {
        var footer = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 0, 16, 8)
        };
        Grid.SetRow(footer, 1);
        SetStaticResource(footer, StackPanel.SpacingProperty, "GapComfortable");

        // Cancel is enabled only while editing and runs CancelSaveCommand.
        var cancelButton = new Button { MinWidth = 100 };
        cancelButton.Classes.Add("Secondary");
        cancelButton.Bind(IsEnabledProperty, new Binding("IsEditing"));
        SetLocalized(cancelButton, ContentControl.ContentProperty, new LanguageLocalizeExtension("Cancel"));
        cancelButton.Bind(Button.CommandProperty, new Binding("CancelSaveCommand"));
        footer.Children.Add(cancelButton);

        var editLabel = LocalizedText(null, "Edit");
        editLabel.Bind(IsVisibleProperty, new Binding("!IsEditing"));
        var saveLabel = LocalizedText(null, "Save");
        saveLabel.Bind(IsVisibleProperty, new Binding("IsEditing"));
        // Both labels share one panel, and the opposite bindings on IsEditing keep only one
        // visible. The button reads Edit in view mode and Save in edit mode while always running
        // EditSaveCommand.
        var editSaveContent = new Panel();
        editSaveContent.Children.Add(editLabel);
        editSaveContent.Children.Add(saveLabel);

        var editSaveButton = new Button
        {
            MinWidth = 100,
            Content = editSaveContent
        };
        editSaveButton.Classes.Add("Primary");
        editSaveButton.Bind(Button.CommandProperty, new Binding("EditSaveCommand"));
        footer.Children.Add(editSaveButton);

        return footer;
    }

    /// <summary>
    /// With no row or column set, the scrim fills the root grid's single cell and covers the main
    /// content while IsFreezeView is true.
    /// </summary>
    private static Border BuildScrim()
    {
        var scrim = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        BindDynamicResource(scrim, Border.BackgroundProperty, "ModalScrimBrush");
        scrim.Bind(IsVisibleProperty, new Binding("IsFreezeView"));

        var focusBehavior = new FocusOnConditionBehavior();
        // The binding's Source is the scrim, so the path starts from the scrim's inherited
        // DataContext. The behavior's IsFocused then follows the same IsFreezeView flag as the
        // scrim's visibility.
        focusBehavior.Bind(FocusOnConditionBehavior.IsFocusedProperty, new Binding("DataContext.IsFreezeView") { Source = scrim });
        Interaction.GetBehaviors(scrim).Add(focusBehavior);

        return scrim;
    }

    /// <summary>
    /// Each flyout slides in from the bottom and is aligned to the bottom edge at full width. Its
    /// IsOpen follows the given view-model boolean through a default binding. All flyouts share the
    /// root cell, so if two are open at once, the one added later draws on top.
    /// </summary>
    private static SlidingFlyoutPanel BuildFlyout(string isOpenPath, Control content)
    {
        var flyout = new SlidingFlyoutPanel
        {
            Direction = SlideDirection.Bottom,
            VerticalAlignment = VerticalAlignment.Bottom,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = content
        };
        flyout.Bind(SlidingFlyoutPanel.IsOpenProperty, new Binding(isOpenPath));
        return flyout;
    }

    private Button IconButton(string styleClass, string? visibilityPath, string commandPath, string tipKey, string iconKey, double iconHeight)
    {
        var button = new Button();
        button.Classes.Add(styleClass);
        // A null visibility path skips the binding, so the button keeps its default visibility.
        if (visibilityPath != null)
            button.Bind(IsVisibleProperty, new Binding(visibilityPath));
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        SetLocalized(button, ToolTip.TipProperty, new LanguageLocalizeExtension(tipKey));

        var icon = new Path { Stretch = Stretch.Uniform };
        SetStaticResource(icon, Path.DataProperty, iconKey);
        // A uniformly stretched Path inside a Viewbox of the given height scales the icon geometry
        // to that height, and its width follows the geometry's aspect ratio.
        button.Content = new Viewbox { Height = iconHeight, Child = icon };

        return button;
    }

    /// <summary>
    /// Places a gray header over a currency-formatted amount at the given grid cell. For example,
    /// AmountCell(1, 0, "RestOfPayments", "RestOfPayment", "RedBrush3") puts the remaining amount
    /// in red at the bottom left.
    /// </summary>
    private StackPanel AmountCell(int row, int column, string headerKey, string amountPath, string? brushKey)
    {
        var cell = TightStack();
        Grid.SetRow(cell, row);
        Grid.SetColumn(cell, column);
        cell.Children.Add(GrayHeader(headerKey));
        cell.Children.Add(ValueText(CurrencyBinding(amountPath), brushKey));
        return cell;
    }

    /// <summary>
    /// This helper is an instance method because SetStaticResource resolves through this control's
    /// resource lookup, and it gives every label-over-value pair the same "GapTight" spacing.
    /// </summary>
    private StackPanel TightStack()
    {
        var stack = new StackPanel();
        SetStaticResource(stack, StackPanel.SpacingProperty, "GapTight");
        return stack;
    }

    private static TextBlock GrayHeader(string key)
    {
        var header = LocalizedText("SmallHeader", key);
        BindDynamicResource(header, TextBlock.ForegroundProperty, "GrayBrush");
        return header;
    }

    private static TextBlock ValueText(IBinding textBinding, string? brushKey)
    {
        var valueText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        valueText.Bind(TextBlock.TextProperty, textBinding);
        valueText.Classes.Add("Title");
        // With a null brush key, no foreground binding is made and the text keeps its inherited
        // colour.
        if (brushKey != null)
            BindDynamicResource(valueText, TextBlock.ForegroundProperty, brushKey);
        return valueText;
    }

    /// <summary>
    /// A null style class adds no class. The text comes from SetLocalized, so it is bound or set
    /// once depending on what the extension returns.
    /// </summary>
    private static TextBlock LocalizedText(string? styleClass, string key)
    {
        var textBlock = new TextBlock();
        if (styleClass != null)
            textBlock.Classes.Add(styleClass);
        SetLocalized(textBlock, TextBlock.TextProperty, new LanguageLocalizeExtension(key));
        return textBlock;
    }

    /// <summary>
    /// Binds four status classes on the element, each switched on when the bound Status compares
    /// equal to one enum value. For example, with suffix "ForDot" and Status Sold, the class
    /// IsSoldForDot is the one driven by the Sold comparison.
    /// </summary>
    private void BindStatusClasses(StyledElement element, string suffix)
    {
        element.BindClass("IsAll" + suffix, StatusEquals(Status.All), null);
        element.BindClass("IsAvailable" + suffix, StatusEquals(Status.Available), null);
        element.BindClass("IsBooked" + suffix, StatusEquals(Status.Booked), null);
        element.BindClass("IsSold" + suffix, StatusEquals(Status.Sold), null);
    }

    /// <summary>
    /// Each call looks up EqualityConverter again and passes the status as the converter parameter,
    /// so the comparison happens in the converter against the bound Status.
    /// </summary>
    private Binding StatusEquals(Status status) => new("Status")
    {
        Converter = FindStaticResource("EqualityConverter") as IValueConverter,
        ConverterParameter = status
    };

    /// <summary>
    /// Formats the value at the given path through CurrencyConverter, one way only. It is used for
    /// the read-only amounts and the reference price.
    /// </summary>
    private Binding CurrencyBinding(string path) => new(path)
    {
        Converter = FindStaticResource("CurrencyConverter") as IValueConverter
    };

    /// <summary>
    /// The control's own resource lookup is tried first. If it fails, the application resources are
    /// searched, and null comes back when neither has the key or no application exists.
    /// </summary>
    private object? FindStaticResource(string key)
    {
        if (this.TryFindResource(key, out var value))
            return value;
        return Application.Current is { } application && application.TryFindResource(key, out value) ? value : null;
    }

    /// <summary>
    /// The value is resolved once at build time and later resource changes do not reach the
    /// property, unlike BindDynamicResource.
    /// </summary>
    private void SetStaticResource(AvaloniaObject target, AvaloniaProperty property, string key)
        => target.SetValue(property, FindStaticResource(key));

    /// <summary>
    /// The observable supplies the resource's current value and pushes new values when the
    /// resources change, so brushes follow updates such as a theme switch.
    /// </summary>
    private static void BindDynamicResource(StyledElement target, AvaloniaProperty property, string key)
        => target.Bind(property, target.GetResourceObservable(key));

    private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, LanguageLocalizeExtension extension)
    {
        // ProvideValue gets a null service provider. Depending on the result, the target is either
        // bound, when the extension returns a binding, or given a plain one-time value.
        var value = extension.ProvideValue(null!);
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }
}
