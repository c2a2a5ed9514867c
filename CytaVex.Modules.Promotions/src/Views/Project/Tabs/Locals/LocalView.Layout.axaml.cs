/*
 * Builds the entire control tree of LocalView in code and binds each element by property path to
 * the inherited LocalViewModel data context. The constructor calls InitializeLayout, which stacks
 * the header, a separator and a scrollable body, then overlays a scrim, four sliding flyouts and a
 * save-error banner in one root Grid. The Create* helpers each return a finished subtree. The
 * small resource and localization helpers at the bottom either set a value once or bind it so that
 * it follows later changes. Names registered in a NameScope let FindControl locate the focus
 * helper and the status toggle later.
 */
using Avalonia.ReactiveUI;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Locals;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Xaml.Interactivity;
using CytaVex.Apps.MVVM.Behaviors;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Locals;
using CytaVex.Modules.Promotions.Views.Project.Others;
using CytaVex.Modules.Promotions.Views.Project.Sections;
using CytaVex.Projects;
using System;

public partial class LocalView : ReactiveUserControl<LocalViewModel>
{
    public LocalView()
    {
        // All construction happens here, so every binding path is resolved against whatever
        // DataContext the view receives later; none of them needs the view model to exist yet.
        InitializeLayout();
    }

    private void InitializeLayout()
    {
        // Collects the names of controls created in code so that FindControl can find them,
        // because setting Name alone does not register a control in a scope.
        var nameScope = new NameScope();

        // SetResource looks the key up once, at construction, so the width does not follow later
        // changes to PanelWidthWide.
        SetResource(this, WidthProperty, "PanelWidthWide");
        VerticalAlignment = VerticalAlignment.Stretch;
        // Dims the content presenter inside any disabled ToggleButton's template to 75% opacity;
        // here that applies to the status toggle whenever IsEditing is false.
        Styles.Add(new Style(x => x.OfType<ToggleButton>().Class(":disabled").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(OpacityProperty, 0.75) }
        });

        // A transparent, focusable element that ignores pointer hits, so it can hold keyboard
        // focus (for example, to take it away from a TextBox) without blocking clicks on the
        // content drawn above it.
        var focusHelper = new Border
        {
            Name = "FocusHelper",
            Background = Brushes.Transparent,
            Focusable = true,
            IsHitTestVisible = false
        };
        nameScope.Register("FocusHelper", focusHelper);

        // Three rows: the header sizes to its content, row 1 is exactly one pixel tall for the
        // separator, and the body takes all remaining height.
        var mainGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,1,*") };
        // The two class bindings are opposites, so exactly one of IsViewing or IsEditing is on for
        // any boolean value, and styles can switch between the two modes.
        mainGrid.BindClass("IsViewing", new Binding("!IsEditing"), null!);
        mainGrid.BindClass("IsEditing", new Binding("IsEditing"), null!);

        var separator = new Border { Height = 1, HorizontalAlignment = HorizontalAlignment.Stretch };
        Grid.SetRow(separator, 1);
        // BindResource uses a resource observable, so the brush updates if the resource changes or
        // only becomes reachable once the view is attached.
        BindResource(separator, Border.BackgroundProperty, "DefaultSepartorBrush");
        SetResource(separator, MarginProperty, "GapGroupBottom");

        // Each child sets its own Grid.Row inside its factory: the header is row 0 and the body is
        // row 2.
        mainGrid.Children.Add(CreateHeader(nameScope));
        mainGrid.Children.Add(separator);
        mainGrid.Children.Add(CreateBody());

        // The scrim covers the whole cell above the main content and is shown only while
        // IsFreezeView is true.
        var scrim = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        BindResource(scrim, Border.BackgroundProperty, "ModalScrimBrush");
        scrim.Bind(IsVisibleProperty, new Binding("IsFreezeView"));
        var focusBehavior = new FocusOnConditionBehavior();
        // The source is the scrim itself, so DataContext.IsFreezeView reads the view model
        // inherited by the scrim; when the view freezes, the behavior focuses the scrim.
        focusBehavior.Bind(FocusOnConditionBehavior.IsFocusedProperty, new Binding("DataContext.IsFreezeView") { Source = scrim });
        Interaction.GetBehaviors(scrim).Add(focusBehavior);

        // The add-client content comes from a view model hosted through ModuleViewHost, while the
        // other three flyouts use fixed view types whose DataContext is bound to a view model
        // property.
        var addClientHost = new ModuleViewHost();
        addClientHost.Bind(ModuleViewHost.ViewModelProperty, new Binding("AddClientSliderVm"));

        var addPaymentAppointmentView = new AddPaymentAppointmentView();
        addPaymentAppointmentView.Bind(DataContextProperty, new Binding("AddPaymentAppointmentVm"));

        var cancelLocalView = new CancelEntityView();
        cancelLocalView.Bind(DataContextProperty, new Binding("CancelLocalVm"));

        // Only the top corners are rounded, which suits a panel that slides up from the bottom
        // edge.
        var confirmSliderView = new ConfirmSliderView { CornerRadius = new CornerRadius(6, 6, 0, 0) };
        confirmSliderView.Bind(DataContextProperty, new Binding("ConfirmSliderVm"));

        var saveErrorBanner = new SaveErrorBanner();
        // A span of 99 rows and columns goes past any rows or columns the root Grid could have, so
        // the banner always covers the whole area.
        Grid.SetRowSpan(saveErrorBanner, 99);
        Grid.SetColumnSpan(saveErrorBanner, 99);

        // The root Grid has no row or column definitions, so all children share one cell, and the
        // order they are added sets their stacking from bottom to top: focus helper, main content,
        // scrim, flyouts, then the banner on top.
        var root = new Grid();
        root.Children.Add(focusHelper);
        root.Children.Add(mainGrid);
        root.Children.Add(scrim);
        root.Children.Add(CreateFlyout("IsOpenAddClient", addClientHost));
        root.Children.Add(CreateFlyout("IsOpenAddMorePaymentAppointments", addPaymentAppointmentView));
        root.Children.Add(CreateFlyout("IsOpenCancelLocal", cancelLocalView));
        root.Children.Add(CreateFlyout("IsOpenConfirmView", confirmSliderView));
        root.Children.Add(saveErrorBanner);
        Content = root;

        // The scope is attached to the view and completed only after every Register call; names
        // registered after Complete would not be reachable through this scope.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// The header is a fixed 76-pixel row with the title and status on the left in the star column,
    /// and the action buttons in the Auto column on the right.
    /// </summary>
    private Grid CreateHeader(NameScope nameScope)
    {
        var header = new Grid
        {
            Height = 76,
            Background = Brushes.Transparent,
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetRow(header, 0);
        SetResource(header, MarginProperty, "GapGroupX");

        var nameLabel = new TextBlock();
        nameLabel.Classes.Add("Meta");
        SetLocalized(nameLabel, TextBlock.TextProperty, new LanguageLocalizeExtension("LocalName"));

        // The name editor is always editable here; only the status toggle and body fields depend
        // on IsEditing.
        var nameBox = new TextBox { Width = 170 };
        nameBox.Bind(TextBox.TextProperty, new Binding("Name"));
        nameBox.Classes.Add("Title");

        var namePanel = new StackPanel { Children = { nameLabel, nameBox } };
        SetResource(namePanel, StackPanel.SpacingProperty, "GapTight");

        var sizeText = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        SetResource(sizeText, MarginProperty, "GapDefaultLeft");
        sizeText.Classes.Add("Micro");
        // Formats the bound Size with a square-metre suffix, so a Size of 85 shows as "85 m²"; the
        // trimming cuts long values with an ellipsis.
        sizeText.Bind(TextBlock.TextProperty, new Binding("Size") { StringFormat = "{0} m²" });

        var identityPanel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Children = { namePanel, sizeText }
        };
        SetResource(identityPanel, StackPanel.SpacingProperty, "GapTight");

        var titlePanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center,
            Children = { identityPanel, CreateStatusSelector(nameScope) }
        };
        Grid.SetColumn(titlePanel, 0);
        SetResource(titlePanel, StackPanel.SpacingProperty, "GapDefault");

        header.Children.Add(titlePanel);
        header.Children.Add(CreateHeaderActions());
        return header;
    }

    /// <summary>
    /// Returns a Grid that stacks a toggle button showing the current status and a popup listing
    /// the status choices, tied together so that the popup's open state and the toggle's checked
    /// state stay in step.
    /// </summary>
    private Grid CreateStatusSelector(NameScope nameScope)
    {
        // A 7-pixel dot whose colour classes are switched by the four BindStatusClass calls below,
        // one class per Status member.
        var statusDot = new Border
        {
            Height = 7,
            Width = 7,
            Opacity = 0.9,
            VerticalAlignment = VerticalAlignment.Center
        };
        SetResource(statusDot, Border.CornerRadiusProperty, "CornerRadiusCircle");
        SetResource(statusDot, MarginProperty, "GapDefaultRight");
        BindStatusClass(statusDot, "IsAllForDot", Status.All);
        BindStatusClass(statusDot, "IsAvailableForDot", Status.Available);
        BindStatusClass(statusDot, "IsBookedForDot", Status.Booked);
        BindStatusClass(statusDot, "IsSoldForDot", Status.Sold);

        var statusText = new TextBlock
        {
            Margin = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        statusText.Classes.Add("BodyStrong");
        // The localization key comes from the bound Status, so the label follows the status value
        // and is translated.
        SetLocalized(statusText, TextBlock.TextProperty, new LanguageLocalizeExtension(new Binding("Status")));

        var statusContent = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children = { statusDot, statusText }
        };
        SetResource(statusContent, MarginProperty, "GapComfortableX");

        var statusBadge = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 26,
            Child = statusContent
        };
        SetResource(statusBadge, Border.CornerRadiusProperty, "CornerRadiusControl");
        // Each call sets one class on the badge, depending on the converter's result for Status
        // compared with that member; styles are expected to colour the badge per class.
        BindStatusClass(statusBadge, "IsAll", Status.All);
        BindStatusClass(statusBadge, "IsAvailable", Status.Available);
        BindStatusClass(statusBadge, "IsBooked", Status.Booked);
        BindStatusClass(statusBadge, "IsSold", Status.Sold);

        var statusToggleButton = new ToggleButton
        {
            Name = "StatusToggleButton",
            Background = Brushes.Transparent,
            VerticalAlignment = VerticalAlignment.Center,
            Content = statusBadge
        };
        // Registered under the same name given to Name, so FindControl("StatusToggleButton")
        // resolves through the view's name scope.
        nameScope.Register("StatusToggleButton", statusToggleButton);
        // The status can be changed only in edit mode; outside it, the disabled style above dims
        // the badge.
        statusToggleButton.Bind(IsEnabledProperty, new Binding("IsEditing"));
        statusToggleButton.Classes.Add("HasNoScale");
        statusToggleButton.Classes.Add("NoPadding");
        // Two-way, so opening or closing the toggle writes IsStatusToggleOpen back to the view
        // model, and the view model can also close it by setting the property.
        statusToggleButton.Bind(ToggleButton.IsCheckedProperty, new Binding("IsStatusToggleOpen") { Mode = BindingMode.TwoWay });

        var statusItems = new ItemsControl
        {
            ItemsPanel = CreateStatusItemsPanel(),
            ItemTemplate = CreateStatusItemTemplate()
        };
        // The list is filled from StatusTypes, with panel and item template supplied by helpers.
        statusItems.Bind(ItemsControl.ItemsSourceProperty, new Binding("StatusTypes"));

        var statusListBorder = new Border { ClipToBounds = true, Child = statusItems };
        BindResource(statusListBorder, Border.BackgroundProperty, "AppCardBrush");
        SetResource(statusListBorder, Border.CornerRadiusProperty, "CornerRadiusSurface");

        // Light dismiss closes the popup on an outside click. Through the two-way chain below,
        // that closing unchecks the toggle, which then writes false to IsStatusToggleOpen.
        var statusPopup = new Popup
        {
            Placement = PlacementMode.BottomEdgeAlignedLeft,
            IsLightDismissEnabled = true,
            PlacementTarget = statusToggleButton,
            Child = statusListBorder
        };
        // Hidden whenever not editing, so a stale open state cannot show the list in view mode.
        statusPopup.Bind(IsVisibleProperty, new Binding("IsEditing"));
        // Popup.IsOpen and ToggleButton.IsChecked are bound both ways, so either side changing
        // updates the other.
        statusPopup.Bind(Popup.IsOpenProperty, new Binding("IsChecked") { Source = statusToggleButton, Mode = BindingMode.TwoWay });

        return new Grid { Children = { statusToggleButton, statusPopup } };
    }

    /// <summary>
    /// Builds the right-hand actions in order: new quote, print contract, an overflow menu holding
    /// the cancel action, and close. Each visible action is governed by its own view model flag.
    /// </summary>
    private StackPanel CreateHeaderActions()
    {
        // Shown only while CanQuote is true.
        var newQuoteButton = new Button { Content = CreateIcon("DocumentFileIcon", 16) };
        newQuoteButton.Classes.Add("HeaderAction");
        newQuoteButton.Bind(IsVisibleProperty, new Binding("CanQuote"));
        newQuoteButton.Bind(Button.CommandProperty, new Binding("NewQuoteCommand"));
        SetLocalized(newQuoteButton, ToolTip.TipProperty, new LanguageLocalizeExtension("QuoteNew"));

        // Shown only while IsThereSelectedClient is true.
        var printContractButton = new Button { Content = CreateIcon("PrintUnfilledIcon", 16) };
        printContractButton.Classes.Add("HeaderAction");
        printContractButton.Bind(IsVisibleProperty, new Binding("IsThereSelectedClient"));
        printContractButton.Bind(Button.CommandProperty, new Binding("PrintContractCommand"));
        SetLocalized(printContractButton, ToolTip.TipProperty, new LanguageLocalizeExtension("ReservationContract"));

        // Lives inside the overflow menu and is visible only while IsSoldOrReserved is true.
        var cancelAction = new ToolbarAction();
        SetResource(cancelAction, ToolbarAction.IconProperty, "CancelIcon");
        cancelAction.Bind(IsVisibleProperty, new Binding("IsSoldOrReserved"));
        cancelAction.Bind(ToolbarAction.CommandProperty, new Binding("CancelCommand"));
        SetLocalized(cancelAction, ToolbarAction.TextProperty, new LanguageLocalizeExtension("CancelReservation"));

        var toolbarOverflow = new ToolbarOverflow
        {
            VerticalAlignment = VerticalAlignment.Center,
            Actions = new StackPanel { Spacing = 0, Children = { cancelAction } }
        };

        // The close icon is smaller (12) than the other header icons (16).
        var closeButton = new Button { Content = CreateIcon("CloseIcon", 12) };
        closeButton.Classes.Add("PanelClose");
        SetLocalized(closeButton, ToolTip.TipProperty, new LanguageLocalizeExtension("Close"));
        closeButton.Bind(Button.CommandProperty, new Binding("ClosePageCommand"));

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center,
            Children = { newQuoteButton, printContractButton, toolbarOverflow, closeButton }
        };
        Grid.SetColumn(actions, 1);
        SetResource(actions, StackPanel.SpacingProperty, "GapDefault");
        return actions;
    }

    /// <summary>
    /// Returns the body placed in row 2 of the main grid: a scrollable stack of sections on top,
    /// and a Cancel and Edit/Save footer below.
    /// </summary>
    private Grid CreateBody()
    {
        // The five sections stack in fixed order; the payments and activity parts are expanders
        // built below, and the others are separate view classes.
        var sections = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Children =
            {
                new ClientSection(),
                CreatePaymentsExpander(),
                new SchedulePaymentsSection(),
                new GallerySection(),
                CreateActivityExpander()
            }
        };
        SetResource(sections, StackPanel.SpacingProperty, "GapTight");

        // Horizontal scrolling is disabled so the sections wrap to the panel width; the vertical
        // bar appears only when needed.
        var scrollViewer = new ScrollViewer
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = sections
        };
        scrollViewer.Classes.Add("SmallBarAndPadding");
        // The nearest ancestor Grid is scrollHost, so the viewer's maximum height equals the
        // host's actual height; without a finite cap, the StackPanel content would grow instead of
        // scrolling.
        scrollViewer.Bind(MaxHeightProperty, new Binding("Bounds.Height")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Grid) }
        });

        var scrollHost = new Grid
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Children = { scrollViewer }
        };
        Grid.SetRow(scrollHost, 0);
        SetResource(scrollHost, MarginProperty, "GapComfortableBottom");

        // Cancel is usable only in edit mode and runs CancelSaveCommand.
        var cancelButton = new Button { MinWidth = 100 };
        cancelButton.Classes.Add("Secondary");
        cancelButton.Bind(IsEnabledProperty, new Binding("IsEditing"));
        SetLocalized(cancelButton, ContentControl.ContentProperty, new LanguageLocalizeExtension("Cancel"));
        cancelButton.Bind(Button.CommandProperty, new Binding("CancelSaveCommand"));

        // The two labels have opposite visibility inside one Panel, so the same button reads Edit
        // when viewing and Save when editing; both states run EditSaveCommand, so the view model
        // decides what each press does.
        var editText = new TextBlock();
        editText.Bind(IsVisibleProperty, new Binding("!IsEditing"));
        SetLocalized(editText, TextBlock.TextProperty, new LanguageLocalizeExtension("Edit"));

        var saveText = new TextBlock();
        saveText.Bind(IsVisibleProperty, new Binding("IsEditing"));
        SetLocalized(saveText, TextBlock.TextProperty, new LanguageLocalizeExtension("Save"));

        var editSaveButton = new Button
        {
            MinWidth = 100,
            Content = new Panel { Children = { editText, saveText } }
        };
        editSaveButton.Classes.Add("Primary");
        editSaveButton.Bind(Button.CommandProperty, new Binding("EditSaveCommand"));

        var footer = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 0, 16, 8),
            Children = { cancelButton, editSaveButton }
        };
        Grid.SetRow(footer, 1);
        SetResource(footer, StackPanel.SpacingProperty, "GapComfortable");

        // Row 0 (star) gives the scroll area all spare height and row 1 (Auto) sizes to the
        // footer.
        var body = new Grid
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            RowDefinitions = new RowDefinitions("*,Auto"),
            Margin = new Thickness(4, 0, 0, 4),
            Children = { scrollHost, footer }
        };
        Grid.SetRow(body, 2);
        return body;
    }

    /// <summary>
    /// Builds the Payments expander: editable size and price in two equal columns, a reference
    /// price with a negotiation figure beside it, and a 2x2 grid of totals.
    /// </summary>
    private Expander CreatePaymentsExpander()
    {
        // Bound to Size without a converter; the filter behavior only lets decimal input through,
        // and the box becomes read-only outside edit mode.
        var sizeBox = new TextBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        sizeBox.Classes.Add("AreaTextBoxInMeterSquare");
        sizeBox.Bind(TextBox.TextProperty, new Binding("Size"));
        TextInputFilterBehavior.SetNumericType(sizeBox, NumericType.Decimal);
        TextInputFilterBehavior.SetEnableNumericInputFilter(sizeBox, true);
        sizeBox.Bind(TextBox.IsReadOnlyProperty, new Binding("!IsEditing"));

        var sizePanel = new StackPanel { Children = { CreateSmallHeader("Size"), sizeBox } };
        Grid.SetColumn(sizePanel, 0);
        SetResource(sizePanel, MarginProperty, "GapTightLeft");
        SetResource(sizePanel, StackPanel.SpacingProperty, "GapTight");

        var priceBox = new TextBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        priceBox.Classes.Add("CurrencyTextBox");
        TextInputFilterBehavior.SetNumericType(priceBox, NumericType.Decimal);
        TextInputFilterBehavior.SetEnableNumericInputFilter(priceBox, true);
        // Goes through CulturedNumberConverter both ways and writes back only when the box loses
        // focus, so the view model receives the finished number rather than each keystroke.
        priceBox.Bind(TextBox.TextProperty, new Binding("TotalPrice")
        {
            Converter = (IValueConverter?)StaticResource("CulturedNumberConverter"),
            UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
            Mode = BindingMode.TwoWay
        });
        priceBox.Bind(TextBox.IsReadOnlyProperty, new Binding("!IsEditing"));

        var pricePanel = new StackPanel { Children = { CreateSmallHeader("Price"), priceBox } };
        Grid.SetColumn(pricePanel, 1);
        SetResource(pricePanel, MarginProperty, "GapTightLeft");
        SetResource(pricePanel, StackPanel.SpacingProperty, "GapTight");

        var sizeAndPriceGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Children = { sizePanel, pricePanel }
        };

        // Always read-only and formatted with CurrencyConverter; visible only when
        // HasReferencePrice is true.
        var referencePriceBox = new TextBox
        {
            IsReadOnly = true,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        referencePriceBox.Bind(TextBox.TextProperty, CreateCurrencyBinding("ReferencePrice"));
        referencePriceBox.Bind(IsVisibleProperty, new Binding("HasReferencePrice"));

        // Shown instead of the reference price when HasReferencePrice is false; the negotiation
        // panel below hides in the same case.
        var noReferencePriceHint = new TextBlock { TextWrapping = TextWrapping.Wrap };
        noReferencePriceHint.Classes.Add("Meta");
        noReferencePriceHint.Bind(IsVisibleProperty, new Binding("!HasReferencePrice"));
        BindResource(noReferencePriceHint, TextBlock.ForegroundProperty, "GrayBrush");
        SetLocalized(noReferencePriceHint, TextBlock.TextProperty, new LanguageLocalizeExtension("NoReferencePriceHint"));

        var referencePricePanel = new StackPanel
        {
            Children = { CreateSmallHeader("ReferencePrice"), referencePriceBox, noReferencePriceHint }
        };
        Grid.SetColumn(referencePricePanel, 0);
        SetResource(referencePricePanel, StackPanel.SpacingProperty, "GapTight");

        var negociationPanel = new StackPanel
        {
            Children =
            {
                CreateGrayHeader("Negociation"),
                CreateValueText(new Binding("NegociationText"), "BlueBlackBrush")
            }
        };
        Grid.SetColumn(negociationPanel, 2);
        SetResource(negociationPanel, StackPanel.SpacingProperty, "GapTight");
        negociationPanel.Bind(IsVisibleProperty, new Binding("HasReferencePrice"));

        // The middle column is a fixed 12-pixel gap, so the reference price sits in column 0 and
        // the negotiation figure in column 2.
        var referencePriceGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,12,*"),
            Children = { referencePricePanel, negociationPanel }
        };

        // Total payment, total price and rest of payment fill cells (0,0), (0,1) and (1,0) of the
        // 2x2 grid, leaving (1,1) empty.
        var totalPaymentPanel = new StackPanel
        {
            Children =
            {
                CreateGrayHeader("TotalPayment"),
                CreateValueText(CreateCurrencyBinding("TotalPaymentAmount"), "GreenBrush3")
            }
        };
        Grid.SetRow(totalPaymentPanel, 0);
        Grid.SetColumn(totalPaymentPanel, 0);
        SetResource(totalPaymentPanel, StackPanel.SpacingProperty, "GapTight");

        var totalPricePanel = new StackPanel
        {
            Children =
            {
                CreateGrayHeader("TotalPrice"),
                CreateValueText(CreateCurrencyBinding("TotalPrice"), null)
            }
        };
        Grid.SetRow(totalPricePanel, 0);
        Grid.SetColumn(totalPricePanel, 1);
        SetResource(totalPricePanel, StackPanel.SpacingProperty, "GapTight");

        var restOfPaymentPanel = new StackPanel
        {
            Children =
            {
                CreateGrayHeader("RestOfPayments"),
                CreateValueText(CreateCurrencyBinding("RestOfPayment"), "RedBrush3")
            }
        };
        Grid.SetRow(restOfPaymentPanel, 1);
        Grid.SetColumn(restOfPaymentPanel, 0);
        SetResource(restOfPaymentPanel, StackPanel.SpacingProperty, "GapTight");

        var totalsGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            RowDefinitions = new RowDefinitions("*,*"),
            Children = { totalPaymentPanel, totalPricePanel, restOfPaymentPanel }
        };
        SetResource(totalsGrid, MarginProperty, "GapTightTop");

        // The three blocks stack vertically with the GapGroup spacing between them.
        var paymentsPanel = new StackPanel { Children = { sizeAndPriceGrid, referencePriceGrid, totalsGrid } };
        SetResource(paymentsPanel, StackPanel.SpacingProperty, "GapGroup");

        var paymentsExpander = new Expander
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = paymentsPanel
        };
        SetLocalized(paymentsExpander, HeaderedContentControl.HeaderProperty, new LanguageLocalizeExtension("Payments"));
        return paymentsExpander;
    }

    /// <summary>
    /// Wraps the activity content, supplied through ActivityVm via ModuleViewHost, in a localized,
    /// stretching expander.
    /// </summary>
    private Expander CreateActivityExpander()
    {
        var activityHost = new ModuleViewHost();
        activityHost.Bind(ModuleViewHost.ViewModelProperty, new Binding("ActivityVm"));

        var activityExpander = new Expander
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = activityHost
        };
        SetLocalized(activityExpander, HeaderedContentControl.HeaderProperty, new LanguageLocalizeExtension("Activity"));
        return activityExpander;
    }

    /// <summary>
    /// Every flyout slides up and sits on the bottom edge of the root cell. Its open state is bound
    /// to the given view model path, such as IsOpenAddClient.
    /// </summary>
    private static SlidingFlyoutPanel CreateFlyout(string isOpenPath, Control content)
    {
        var flyout = new SlidingFlyoutPanel
        {
            Direction = SlideDirection.Up,
            VerticalAlignment = VerticalAlignment.Bottom,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = content
        };
        flyout.Bind(SlidingFlyoutPanel.IsOpenProperty, new Binding(isOpenPath));
        return flyout;
    }

    /// <summary>
    /// The icon geometry is read once from the resource key and scaled uniformly inside a Viewbox
    /// of the given height, so width follows the geometry's aspect ratio.
    /// </summary>
    private Viewbox CreateIcon(string iconKey, double height)
    {
        var path = new Path { Stretch = Stretch.Uniform };
        SetResource(path, Path.DataProperty, iconKey);
        return new Viewbox { Height = height, Child = path };
    }

    private static TextBlock CreateSmallHeader(string key)
    {
        var header = new TextBlock();
        header.Classes.Add("SmallHeader");
        SetLocalized(header, TextBlock.TextProperty, new LanguageLocalizeExtension(key));
        return header;
    }

    /// <summary>
    /// Same as the small header, but with a foreground bound to GrayBrush so it tracks resource
    /// changes.
    /// </summary>
    private static TextBlock CreateGrayHeader(string key)
    {
        var header = CreateSmallHeader(key);
        BindResource(header, TextBlock.ForegroundProperty, "GrayBrush");
        return header;
    }

    /// <summary>
    /// Large wrapped text for a bound value; a null foreground key keeps the inherited foreground,
    /// as used for TotalPrice.
    /// </summary>
    private static TextBlock CreateValueText(IBinding textBinding, string? foregroundKey)
    {
        var text = new TextBlock { TextWrapping = TextWrapping.Wrap };
        text.Bind(TextBlock.TextProperty, textBinding);
        text.Classes.Add("Title");
        if (foregroundKey != null)
            BindResource(text, TextBlock.ForegroundProperty, foregroundKey);
        return text;
    }

    /// <summary>
    /// One-way display binding that formats the value through the CurrencyConverter resource.
    /// </summary>
    private Binding CreateCurrencyBinding(string path) =>
        new Binding(path) { Converter = (IValueConverter?)StaticResource("CurrencyConverter") };

    /// <summary>
    /// Sets className on target according to the resource named EqualityConverter, given the bound
    /// Status and the supplied member as its parameter; the class follows the converter's result
    /// whenever Status changes.
    /// </summary>
    private void BindStatusClass(StyledElement target, string className, Status status) =>
        target.BindClass(className, new Binding("Status")
        {
            Converter = (IValueConverter?)StaticResource("EqualityConverter"),
            ConverterParameter = status
        }, null!);

    /// <summary>
    /// Looks the key up from this control first and then from the application resources; the result
    /// is null when neither lookup finds it.
    /// </summary>
    private object? StaticResource(string key) =>
        this.TryFindResource(key, out var value) ? value : Application.Current?.FindResource(key);

    /// <summary>
    /// A one-time assignment: if the key is missing when this runs, the property is set to null and
    /// is not updated later.
    /// </summary>
    private void SetResource(AvaloniaObject target, AvaloniaProperty property, string key) =>
        target.SetValue(property, StaticResource(key));

    /// <summary>
    /// Unlike SetResource, this subscribes to the resource, so the property follows theme or
    /// resource changes for the lifetime of the binding.
    /// </summary>
    private static void BindResource(StyledElement target, AvaloniaProperty property, string key) =>
        target.Bind(property, target.GetResourceObservable(key));

    /// <summary>
    /// Runs the markup extension by hand, outside XAML, giving it the target object and property it
    /// would normally get from the XAML loader.
    /// </summary>
    private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, LanguageLocalizeExtension localize)
    {
        var value = localize.ProvideValue(new ValueTargetProvider(target, property));
        // The extension may return a binding, for example one that follows the language or a bound
        // key, or a plain value; a binding is attached and anything else is set directly.
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }

    /// <summary>
    /// A minimal service provider that answers only the IProvideValueTarget request with the
    /// supplied target object and property.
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

        /// <summary>
        /// Any other service type returns null, so an extension that needs more services finds them
        /// missing.
        /// </summary>
        public object? GetService(Type serviceType) =>
            serviceType == typeof(IProvideValueTarget) ? this : null;
    }

    // Clic sur le conteneur parent → met le focus sur le helper
    private void OnParentPointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        // On focus le helper (jamais le TextBox directement)
        this.FindControl<Control>("FocusHelper")?.Focus();
    }

    /// <summary>
    /// Cherche un Control par son x:Name dans le visual tree enfant.
    /// </summary>
    private Control? FindControlByName(string name)
    {
        // Walks the control tree built above, starting from the view itself, and returns the first
        // control whose Name matches, or null.
        return SearchTree(this, name);
    }

    /// <summary>
    /// Depth-first search that checks the node before its children. For example, SearchTree(this,
    /// "FocusHelper") goes from the view's Content into the root Grid and matches its first child.
    /// </summary>
    private static Control? SearchTree(Control root, string name)
    {
        // Vérifie si c'est le nœud recherché (Name attribute correspond à x:Name ou Name)
        if (root.Name == name)
            return root;

        // Parcourt récursivement les enfants visuels directs
        if (root is Panel panel)
        {
            // Children are searched in collection order, so when two controls share a name, the
            // one added first wins.
            foreach (var child in panel.Children)
            {
                if (child is Control control)
                {
                    var found = SearchTree(control, name);
                    if (found != null) return found;
                }
            }
        }
        else if (root is Decorator dec)
        {
            // A Decorator such as Border has one Child, which is searched only when it is a
            // Control.
            if (dec.Child is Control control)
            {
                var found = SearchTree(control, name);
                if (found != null) return found;
            }
        }
        else if (root is ContentControl cc)
        {
            // A ContentControl is descended only when its Content is itself a Control; content
            // that is view model data is skipped.
            if (cc.Content is Control innerControl)
            {
                var found = SearchTree(innerControl, name);
                if (found != null) return found;
            }
        }

        // Any other control type, such as an ItemsControl, Popup or Expander, ends the search on
        // this branch, so controls inside them are not found.
        return null;
    }
}
