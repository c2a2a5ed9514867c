/*
 * Builds the purchase order detail view in code rather than markup. InitializeComponent creates a
 * page shell, binds its title, loading, error, retry, close and tab-layout slots to view model
 * paths, then adds a date line, a status chip and a tab control with five pages. Each page builder
 * assembles stacks, grids, lists and empty states from small factory helpers. Every property is
 * set in one of three ways: a resource looked up once by key, a localized value, or a binding by
 * path that resolves against the inherited DataContext.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using CytaVex.Apps.MVVM.Behaviors;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Purchases.ViewModels;
using Avalonia.ReactiveUI;

namespace CytaVex.Modules.Purchases.Views;

#pragma warning disable CS8653
#pragma warning disable CS8670

public partial class PurchaseOrderOverviewView : ReactiveUserControl<PurchaseOrderOverviewViewModel>
{
    /// <summary>
    /// The shell replaces Content, so anything assigned to Content before this call is discarded.
    /// "!IsLoaded" uses Avalonia's negation syntax, so the shell shows its loading state while
    /// IsLoaded is false. TabStrip is bound both to the shell and to the tab control, so both read
    /// the same layout options. Both chip colours pass through the KeyToBrush converter. If that
    /// resource is missing, the cast yields null and the raw bound values are used unconverted.
    /// </summary>
    private void InitializeComponent()
    {
        VerticalAlignment = VerticalAlignment.Stretch;
        SetResource(this, Layoutable.WidthProperty, "PanelWidthWide");

        var shell = new DetailPageShell();
        Content = shell;
        BindTo(shell, DetailPageShell.TitleProperty, "OrderNumber");
        BindTo(shell, DetailPageShell.IsLoadingProperty, "!IsLoaded");
        BindTo(shell, DetailPageShell.LoadErrorProperty, "LoadErrorText");
        BindTo(shell, DetailPageShell.RetryCommandProperty, "ReloadCommand");
        BindTo(shell, DetailPageShell.CloseCommandProperty, "CloseCommand");
        BindTo(shell, DetailPageShell.TabLayoutProperty, "TabStrip");

        var date = CreateBoundText("Meta", "DateText");
        shell.Meta = date;

        var chip = new Border();
        chip.Classes.Add("Chip");
        var brushConverter = FindStaticResource("KeyToBrush") as IValueConverter;
        BindTo(chip, Border.BackgroundProperty, "AccentBgKey", brushConverter);
        var status = CreateText("Micro");
        BindTo(status, TextBlock.ForegroundProperty, "AccentFgKey", brushConverter);
        BindTo(status, TextBlock.TextProperty, "StatusLabel");
        chip.Child = status;
        shell.States = chip;

        var tabs = new ScrollableTabControl();
        tabs.Classes.Add("ContentHasNoMargin");
        tabs.Classes.Add("ButtonSpaceOnTheTopRightCorner");
        BindTo(tabs, TabLayout.OptionsProperty, "TabStrip");
        tabs.Items.Add(CreateTab("Overview", "OverviewIcon", "Overview", BuildOverviewPage()));
        tabs.Items.Add(CreateTab("Receipts", "ReceiptIcon", "Receipts", BuildReceiptsPage()));
        tabs.Items.Add(CreateTab("Situations", "BuildingIcon", "Situations", BuildSituationsPage()));
        tabs.Items.Add(CreateTab("Invoices", "DocumentFileIcon", "Invoices", BuildInvoicesPage()));
        tabs.Items.Add(CreateTab("Schedule", "CalenderIcon", "SupplierSchedule", BuildSchedulePage()));
        shell.PageContent = tabs;
    }

    /// <summary>
    /// Children are added top to bottom in display order: subject, key facts, amendment lines,
    /// order lines, totals, restatement block and notes.
    /// </summary>
    private Control BuildOverviewPage()
    {
        var panel = CreateStack("GapComfortable");

        var subject = CreateBoundText("Body", "Subject");
        subject.TextWrapping = TextWrapping.Wrap;
        panel.Children.Add(subject);

        var facts = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*,*,*,*") };
        // Each field sets its own Grid.Column, so the indices 0 to 4 must stay in step with the
        // five star columns declared above.
        facts.Children.Add(CreateLinkField(0, "Project", "ProjectName", "OpenProjectCommand"));
        facts.Children.Add(CreateLinkField(1, "Supplier", "SupplierName", "OpenSupplierCommand"));
        // Only the phase value gets trimming. A long name is cut with an ellipsis inside its
        // equal-width column.
        facts.Children.Add(CreateField(2, "Meta", "ConstructionPhase", "Body", "PhaseName", true));
        facts.Children.Add(CreateField(3, "Meta", "PoDelay", "Body", "ExecutionDelay"));
        facts.Children.Add(CreateField(4, "Meta", "PoRetention", "Body", "RetentionText"));
        panel.Children.Add(facts);

        // Both rows are present at all times. Each is shown or hidden by its own boolean path, so
        // either, both or neither may be visible.
        panel.Children.Add(CreateInlineInfo("IsAmendment", "PoAmendmentOf", "AmendmentOfNumber"));
        panel.Children.Add(CreateInlineInfo("HasAmendments", "PoAmendments", "AmendmentsText"));

        var linesBorder = new Border();
        SetResource(linesBorder, Border.CornerRadiusProperty, "CornerRadiusControl");
        SetResource(linesBorder, Decorator.PaddingProperty, "PaddingSnug");
        // The border brush is a dynamic resource binding, so it follows later resource changes.
        // Values applied through SetResource are read once when the view is built.
        linesBorder.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("DefaultBorderBrush"));
        SetResource(linesBorder, Border.BorderThicknessProperty, "BorderThin");
        var linesPanel = CreateStack("GapTight");
        // These fixed widths only line up with the row cells if the OrderLineRow template uses the
        // same column widths. Column 0 takes all remaining space.
        var linesHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,130,130,70,140") };
        linesHeader.Children.Add(CreateColumnHeader(0, "PoDesignation", false));
        linesHeader.Children.Add(CreateColumnHeader(1, "PoQuantity", true));
        linesHeader.Children.Add(CreateColumnHeader(2, "PoUnitPrice", true));
        linesHeader.Children.Add(CreateColumnHeader(3, "Tva", true));
        linesHeader.Children.Add(CreateColumnHeader(4, "Total", true));
        linesPanel.Children.Add(linesHeader);
        // The template ignores its item and name scope and builds a fresh row control for each
        // line. Each row binds against its own OrderLineRow as DataContext.
        linesPanel.Children.Add(CreateList("Lines", new FuncDataTemplate<OrderLineRow>((_, _) => BuildOrderLineRowTemplate())));
        linesBorder.Child = linesPanel;
        panel.Children.Add(linesBorder);

        var totalsBorder = new Border();
        SetResource(totalsBorder, Border.CornerRadiusProperty, "CornerRadiusControl");
        SetResource(totalsBorder, Decorator.PaddingProperty, "PaddingRoomy");
        totalsBorder.Bind(Border.BackgroundProperty, new DynamicResourceExtension("GrayBackgroundBrush2"));
        // Six equal columns hold the six totals. Indices 0 to 5 below must match them.
        var totals = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*,*,*,*,*") };
        totals.Children.Add(CreateField(0, "Micro", "PoTotalExclTax", "BodyStrong", "TotalExclTaxText"));
        totals.Children.Add(CreateField(1, "Micro", "Tva", "BodyStrong", "TotalVatText"));
        totals.Children.Add(CreateField(2, "Micro", "PoTotalInclTax", "BodyStrong", "TotalInclTaxText"));
        totals.Children.Add(CreateField(3, "Micro", "PoInvoicedAmount", "BodyStrong", "InvoicedText"));
        totals.Children.Add(CreateField(4, "Micro", "PoRemainingAmount", "BodyStrong", "RemainingText"));
        totals.Children.Add(CreateField(5, "Micro", "SitRetention", "BodyStrong", "RetentionAmountText"));
        totalsBorder.Child = totals;
        panel.Children.Add(totalsBorder);

        var restatementBorder = new Border();
        // The whole block is hidden unless HasRestatement is true. Inside it, each optional line
        // also hides itself when its own string is null or empty.
        BindTo(restatementBorder, Visual.IsVisibleProperty, "HasRestatement");
        SetResource(restatementBorder, Border.CornerRadiusProperty, "CornerRadiusControl");
        SetResource(restatementBorder, Decorator.PaddingProperty, "PaddingRoomy");
        restatementBorder.Bind(Border.BackgroundProperty, new DynamicResourceExtension("LightYellowBrush"));
        var restatementPanel = CreateStack("GapTight");
        restatementPanel.Children.Add(CreateLocalizedText("BodyStrong", "PoRestatementTitle"));
        restatementPanel.Children.Add(CreateOptionalText("Meta", "RestatementDoubleText"));
        restatementPanel.Children.Add(CreateOptionalText("Meta", "RestatementVatText"));
        restatementPanel.Children.Add(CreateOptionalText("Micro", "RestatementReferences"));
        var restatementHint = CreateLocalizedText("Micro", "PoRestatementHint");
        restatementHint.TextWrapping = TextWrapping.Wrap;
        restatementPanel.Children.Add(restatementHint);
        restatementBorder.Child = restatementPanel;
        panel.Children.Add(restatementBorder);

        var notes = CreateText("Meta");
        BindTo(notes, Visual.IsVisibleProperty, "HasNotes");
        BindTo(notes, TextBlock.TextProperty, "Notes");
        notes.TextWrapping = TextWrapping.Wrap;
        panel.Children.Add(notes);

        // The finished stack is returned wrapped in a vertically scrolling page with the standard
        // content margin.
        return CreateScrollPage(panel);
    }

    /// <summary>
    /// The page has a progress row with a receive button, an empty state shown when there are no
    /// receipts, and the receipt list.
    /// </summary>
    private Control BuildReceiptsPage()
    {
        var panel = CreateStack("GapDefault");

        var progress = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        var progressPanel = CreateStack("GapTight");
        Grid.SetColumn(progressPanel, 0);
        progressPanel.VerticalAlignment = VerticalAlignment.Center;
        progressPanel.Children.Add(CreateBoundText("BodyStrong", "ReceiptProgressText"));
        // The range is 0 to 100, so ReceiptPercent is read as a percentage. A value of 75 fills
        // three quarters of the bar. The binding is set to OneWay so the bar never writes its
        // value back to the view model.
        var bar = new ProgressBar { Minimum = 0, Maximum = 100, Height = 5 };
        bar.Bind(RangeBase.ValueProperty, new Binding("ReceiptPercent") { Mode = BindingMode.OneWay });
        progressPanel.Children.Add(bar);
        progress.Children.Add(progressPanel);

        var receive = new Button();
        Grid.SetColumn(receive, 1);
        receive.Classes.Add("Primary");
        receive.VerticalAlignment = VerticalAlignment.Center;
        SetResource(receive, Layoutable.MarginProperty, "GapGroupLeft");
        // The receive button is hidden, not just disabled, when CanReceive is false.
        BindTo(receive, Visual.IsVisibleProperty, "CanReceive");
        BindTo(receive, Button.CommandProperty, "ReceiveCommand");
        SetLocalized(receive, ContentControl.ContentProperty, "ReceiveAction");
        progress.Children.Add(receive);
        panel.Children.Add(progress);

        // The empty state is visible only when HasReceipts is false. It also shows the shared
        // loading and error state.
        panel.Children.Add(CreateEmptyState("!HasReceipts", "ReceiptNone", "ReceiptNoneHint"));
        panel.Children.Add(CreateList("Receipts", new FuncDataTemplate<ReceiptRow>((_, _) => BuildReceiptRowTemplate())));

        return CreateScrollPage(panel);
    }

    private Control BuildSituationsPage()
    {
        // The situations page is a separate control. Its DataContext is rebound to SituationsVm,
        // so the bindings inside it resolve against that object instead of this view's model.
        var situations = new SituationsBody();
        BindTo(situations, StyledElement.DataContextProperty, "SituationsVm");
        return situations;
    }

    private Control BuildInvoicesPage()
    {
        var panel = CreateStack("GapDefault");
        // The empty state is visible only while HasInvoices is false. Its localized message and
        // hint keys are passed as separate strings.
        panel.Children.Add(CreateEmptyState("!HasInvoices", "NoInvoicesYet", "SitGenerateInvoiceHint"));
        panel.Children.Add(CreateList("Invoices", new FuncDataTemplate<OrderInvoiceRow>((_, _) => BuildOrderInvoiceRowTemplate())));
        return CreateScrollPage(panel);
    }

    private Control BuildSchedulePage()
    {
        var panel = CreateStack("GapDefault");

        // The total line is built from three runs: the localized label, a literal " : " separator,
        // and the semi-bold amount bound to OpenDueText.
        var openDue = CreateText("Meta");
        var openDueLabel = new Run();
        SetLocalized(openDueLabel, Run.TextProperty, "DueOpenTotal");
        openDue.Inlines!.Add(openDueLabel);
        openDue.Inlines.Add(new Run { Text = " : " });
        var openDueAmount = new Run { FontWeight = FontWeight.SemiBold };
        BindTo(openDueAmount, Run.TextProperty, "OpenDueText");
        openDue.Inlines.Add(openDueAmount);
        panel.Children.Add(openDue);

        // The empty state follows the same pattern as the other tabs, driven by the negated
        // HasDues flag.
        panel.Children.Add(CreateEmptyState("!HasDues", "NoDuesTitle", "NoDuesDescription"));
        panel.Children.Add(CreateList("Dues", new FuncDataTemplate<OrderDueRow>((_, _) => BuildOrderDueRowTemplate())));

        return CreateScrollPage(panel);
    }

    /// <summary>
    /// The key tags the tab for TabLayout, and the header gets its icon resource and localized
    /// text. The body argument is evaluated before this call, so all five pages are constructed
    /// when the view is built. LazyLoadingPanel only receives them afterwards.
    /// </summary>
    private TabItem CreateTab(string key, string iconKey, string textKey, Control body)
    {
        var tab = new TabItem();
        TabLayout.SetKey(tab, key);
        var header = new TabHeader();
        SetResource(header, TabHeader.IconProperty, iconKey);
        SetLocalized(header, TabHeader.TextProperty, textKey);
        tab.Header = header;
        tab.Content = new LazyLoadingPanel { Content = body };
        return tab;
    }

    /// <summary>
    /// The margin goes on the stack, not the viewer, so the scrollbar stays at the edge. Horizontal
    /// scrolling is disabled, so content is measured to the available width and wrapping text wraps
    /// instead of scrolling sideways.
    /// </summary>
    private ScrollViewer CreateScrollPage(StackPanel panel)
    {
        SetResource(panel, Layoutable.MarginProperty, "MarginPanelContent");
        return new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = panel
        };
    }

    private StackPanel CreateStack(string spacingKey)
    {
        var panel = new StackPanel();
        SetResource(panel, StackPanel.SpacingProperty, spacingKey);
        return panel;
    }

    /// <summary>
    /// Builds a label above a bound value, placed in the given grid column. With trimmed set, the
    /// value is cut with an ellipsis instead of overflowing.
    /// </summary>
    private StackPanel CreateField(int column, string labelClass, string labelKey, string valueClass, string path, bool trimmed = false)
    {
        var panel = CreateStack("GapTight");
        Grid.SetColumn(panel, column);
        panel.Children.Add(CreateLocalizedText(labelClass, labelKey));
        var value = CreateBoundText(valueClass, path);
        if (trimmed)
            value.TextTrimming = TextTrimming.CharacterEllipsis;
        panel.Children.Add(value);
        return panel;
    }

    /// <summary>
    /// The name is shown inside a link-styled button that runs the bound command. The tooltip binds
    /// to the same path, so a name trimmed with an ellipsis can still be read in full.
    /// </summary>
    private StackPanel CreateLinkField(int column, string labelKey, string namePath, string commandPath)
    {
        var panel = CreateStack("GapTight");
        Grid.SetColumn(panel, column);
        panel.Children.Add(CreateLocalizedText("Meta", labelKey));

        var link = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left
        };
        link.Classes.Add("EntityLink");
        SetResource(link, Layoutable.MarginProperty, "GapComfortableRight");
        BindTo(link, ToolTip.TipProperty, namePath);
        BindTo(link, Button.CommandProperty, commandPath);
        var name = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        BindTo(name, TextBlock.TextProperty, namePath);
        link.Content = name;
        panel.Children.Add(link);
        return panel;
    }

    /// <summary>
    /// Builds a horizontal label and value pair, shown only while visiblePath is true. Both parts
    /// are vertically centred so texts with different styles line up.
    /// </summary>
    private StackPanel CreateInlineInfo(string visiblePath, string labelKey, string path)
    {
        var panel = CreateStack("GapDefault");
        panel.Orientation = Orientation.Horizontal;
        BindTo(panel, Visual.IsVisibleProperty, visiblePath);
        var label = CreateLocalizedText("Meta", labelKey);
        label.VerticalAlignment = VerticalAlignment.Center;
        panel.Children.Add(label);
        var value = CreateBoundText("Meta", path);
        value.VerticalAlignment = VerticalAlignment.Center;
        panel.Children.Add(value);
        return panel;
    }

    /// <summary>
    /// Header text defaults to left alignment. Pass alignRight for numeric columns so the header
    /// lines up with right-aligned amounts.
    /// </summary>
    private static TextBlock CreateColumnHeader(int column, string key, bool alignRight)
    {
        var header = CreateLocalizedText("Micro", key);
        Grid.SetColumn(header, column);
        if (alignRight)
            header.TextAlignment = TextAlignment.Right;
        return header;
    }

    /// <summary>
    /// The same path drives both the text and its visibility. The IsNotNullOrEmpty converter
    /// collapses the line when the string is null or empty, so it takes no spacing in the stack.
    /// </summary>
    private static TextBlock CreateOptionalText(string styleClass, string path)
    {
        var text = CreateBoundText(styleClass, path);
        text.TextWrapping = TextWrapping.Wrap;
        BindTo(text, Visual.IsVisibleProperty, path, StringConverters.IsNotNullOrEmpty);
        return text;
    }

    /// <summary>
    /// Loading and error come from the same IsLoaded and LoadErrorText paths as the shell.
    /// visiblePath decides when the empty message applies at all.
    /// </summary>
    private static EmptyState CreateEmptyState(string visiblePath, string messageKey, string hintKey)
    {
        var state = new EmptyState();
        BindTo(state, EmptyState.IsLoadingProperty, "!IsLoaded");
        BindTo(state, EmptyState.ErrorProperty, "LoadErrorText");
        BindTo(state, Visual.IsVisibleProperty, visiblePath);
        SetLocalized(state, EmptyState.MessageProperty, messageKey);
        SetLocalized(state, EmptyState.HintProperty, hintKey);
        return state;
    }

    /// <summary>
    /// ItemsSource is bound by path, so the list follows whatever collection the view model exposes
    /// under that name.
    /// </summary>
    private static ItemsControl CreateList(string path, IDataTemplate template)
    {
        var list = new ItemsControl { ItemTemplate = template };
        BindTo(list, ItemsControl.ItemsSourceProperty, path);
        return list;
    }

    private static TextBlock CreateText(string styleClass)
    {
        var text = new TextBlock();
        text.Classes.Add(styleClass);
        return text;
    }

    private static TextBlock CreateLocalizedText(string styleClass, string key)
    {
        var text = CreateText(styleClass);
        SetLocalized(text, TextBlock.TextProperty, key);
        return text;
    }

    private static TextBlock CreateBoundText(string styleClass, string path)
    {
        var text = CreateText(styleClass);
        BindTo(text, TextBlock.TextProperty, path);
        return text;
    }

    /// <summary>
    /// Looks in this control's resource scope first and falls back to the application resources. It
    /// returns null when neither has the key.
    /// </summary>
    private object? FindStaticResource(string key) =>
        this.TryFindResource(key, out var value) ? value : Application.Current?.FindResource(key);

    /// <summary>
    /// A missing key is skipped silently and the property keeps its default. A found value is
    /// copied once, so it does not follow later resource changes.
    /// </summary>
    private void SetResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        var value = FindStaticResource(key);
        if (value != null)
            target.SetValue(property, value);
    }

    private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        // The localize extension is called with a null service provider. If it returns a binding,
        // the binding is attached so the text can update. Any other value is set once.
        var value = new LanguageLocalizeExtension(key).ProvideValue(null!);
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }

    /// <summary>
    /// The binding has no explicit source, so it resolves against the target's DataContext using
    /// the property's default binding mode. The converter is optional and null by default.
    /// </summary>
    private static void BindTo(AvaloniaObject target, AvaloniaProperty property, string path, IValueConverter? converter = null)
    {
        target.Bind(property, new Binding(path) { Converter = converter });
    }
}
