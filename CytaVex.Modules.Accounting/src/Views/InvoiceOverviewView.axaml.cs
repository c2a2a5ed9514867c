/*
 * Builds the invoice detail page in code as a tree of Avalonia controls whose properties bind by
 * path to members of the view model in the DataContext. BuildLayout is the entry point: it sizes
 * the view, then fills a DetailPageShell with a header made of meta text, status chips, action
 * buttons and an overflow menu, plus a tabbed body. Small helpers (Tab, Field, Label, Value,
 * ColumnHeader, Empty, Icon) keep repeated markup uniform. Static resources are read through
 * Resource and translated strings through Localized, which binds or sets depending on what the
 * localization extension returns. Per-row content for lines, settlements and entries comes from
 * FuncDataTemplate callbacks that build a fresh row each time.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Behaviors;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Accounting.ViewModels;
using Path = Avalonia.Controls.Shapes.Path;

namespace CytaVex.Modules.Accounting.Views;

public partial class InvoiceOverviewView : ReactiveUserControl<InvoiceOverviewViewModel>
{
    /// <summary>
    /// Static so the whole tree can be built from the view instance and a service provider alone;
    /// the provider is passed down only so that Localized can hand it to LanguageLocalizeExtension.
    /// </summary>
    private static void BuildLayout(IServiceProvider services, InvoiceOverviewView view)
    {
        // The scope is created first but attached to the view only after Content has been
        // assigned.
        var nameScope = new NameScope();

        view.VerticalAlignment = VerticalAlignment.Stretch;
        // Resource returns object?, so the untyped indexer is used instead of the Width setter;
        // the resource is read once here, so a later change to that resource does not resize the
        // view.
        view[Layoutable.WidthProperty] = Resource("PanelWidthWide");

        // Every header binding resolves against the view model: "!IsLoaded" negates the flag, so
        // the shell shows its loading state until IsLoaded becomes true. TabLayout binds to
        // TabStrip, the same path the tab control in BuildTabs uses for its options.
        view.Content = new DetailPageShell
        {
            [!DetailPageShell.TitleProperty] = new Binding("NumberText"),
            [!DetailPageShell.IsLoadingProperty] = new Binding("!IsLoaded"),
            [!DetailPageShell.LoadErrorProperty] = new Binding("LoadErrorText"),
            [!DetailPageShell.RetryCommandProperty] = new Binding("ReloadCommand"),
            [!DetailPageShell.CloseCommandProperty] = new Binding("CloseCommand"),
            [!DetailPageShell.TabLayoutProperty] = new Binding("TabStrip"),
            Meta = BuildMeta(),
            States = BuildStates(),
            Actions = BuildActions(services),
            Overflow = BuildOverflow(services),
            PageContent = BuildTabs(services),
        };

        // Attaching and then completing the scope after the content exists seals it, so lookups by
        // name in this tree resolve against a finished scope.
        NameScope.SetNameScope(view, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// The whole meta strip is hidden while HasNumber is false. Only the party name trims with an
    /// ellipsis, so a long name shortens while the date stays whole.
    /// </summary>
    private static StackPanel BuildMeta() => new StackPanel
    {
        Orientation = Orientation.Horizontal,
        [StackPanel.SpacingProperty] = Resource("GapDefault"),
        [!Visual.IsVisibleProperty] = new Binding("HasNumber"),
        Children =
        {
            new TextBlock
            {
                // "Meta" is a style class defined by the application styles; the text itself comes
                // only from the binding.
                Classes = { "Meta" },
                [!TextBlock.TextProperty] = new Binding("PartyName"),
                TextTrimming = TextTrimming.CharacterEllipsis,
            },
            new TextBlock
            {
                Classes = { "Meta" },
                [!TextBlock.TextProperty] = new Binding("DateText"),
            },
        },
    };

    /// <summary>
    /// The first chip is always visible and carries the status label. The second shows only while
    /// IsOverdue is true.
    /// </summary>
    private static StackPanel BuildStates() => new StackPanel
    {
        Orientation = Orientation.Horizontal,
        VerticalAlignment = VerticalAlignment.Center,
        [StackPanel.SpacingProperty] = Resource("GapTight"),
        Children =
        {
            new Border
            {
                // Background and foreground bind to resource keys held by the view model and are
                // turned into brushes by the KeyToBrush converter. The explicit cast yields a null
                // converter when the resource lookup returns null, but throws if the resource
                // exists and is not an IValueConverter.
                Classes = { "Chip" },
                [!Border.BackgroundProperty] = new Binding("AccentBgKey") { Converter = (IValueConverter?)Resource("KeyToBrush") },
                Child = new TextBlock
                {
                    Classes = { "Micro" },
                    [!TextBlock.ForegroundProperty] = new Binding("AccentFgKey") { Converter = (IValueConverter?)Resource("KeyToBrush") },
                    [!TextBlock.TextProperty] = new Binding("StatusLabel"),
                },
            },
            new Border
            {
                Classes = { "Chip", "ChipDanger" },
                [!Visual.IsVisibleProperty] = new Binding("IsOverdue"),
                Child = new TextBlock
                {
                    Classes = { "Micro" },
                    [!TextBlock.TextProperty] = new Binding("OverdueText"),
                },
            },
        },
    };

    /// <summary>
    /// Header buttons combine tooltips fixed at build time through Localized with one tooltip
    /// (OpenPartyTip) bound to the view model. The party button's icon is also chosen at runtime,
    /// by converting PartyIconKey through KeyToGeometry.
    /// </summary>
    private static StackPanel BuildActions(IServiceProvider services) => new StackPanel
    {
        Orientation = Orientation.Horizontal,
        VerticalAlignment = VerticalAlignment.Center,
        [StackPanel.SpacingProperty] = Resource("GapDefault"),
        Children =
        {
            new Button
            {
                // The only text button in the strip; its caption and visibility both come from the
                // view model, so it has no localized label.
                Classes = { "Secondary" },
                VerticalAlignment = VerticalAlignment.Center,
                [!Visual.IsVisibleProperty] = new Binding("HasLead"),
                [!Button.CommandProperty] = new Binding("LeadCommand"),
                [!ContentControl.ContentProperty] = new Binding("LeadText"),
            },
            Localized(new Button
            {
                Classes = { "HeaderAction" },
                [!Visual.IsVisibleProperty] = new Binding("CanCollect"),
                [!Button.CommandProperty] = new Binding("CollectCommand"),
                Content = Icon("CashierIcon"),
            }, ToolTip.TipProperty, "Encaisser", services),
            new Button
            {
                Classes = { "HeaderAction" },
                [!Button.CommandProperty] = new Binding("OpenPartyCommand"),
                [!ToolTip.TipProperty] = new Binding("OpenPartyTip"),
                Content = new Viewbox
                {
                    Height = 16d,
                    Child = new Path
                    {
                        [!Path.DataProperty] = new Binding("PartyIconKey") { Converter = (IValueConverter?)Resource("KeyToGeometry") },
                        Stretch = Stretch.Uniform,
                    },
                },
            },
            Localized(new Button
            {
                Classes = { "HeaderAction" },
                [!Visual.IsVisibleProperty] = new Binding("HasOrder"),
                [!Button.CommandProperty] = new Binding("OpenOrderCommand"),
                Content = Icon("DocumentFileIcon"),
            }, ToolTip.TipProperty, "OpenPurchaseOrder", services),
        },
    };

    /// <summary>
    /// Spacing 0 stacks the menu entries flush. The first entry is always visible, and each of the
    /// other three is gated by its own flag. The credit entry is marked destructive, and its text
    /// is bound through CreditActionLabel rather than looked up by a localization key.
    /// </summary>
    private static ToolbarOverflow BuildOverflow(IServiceProvider services) => new ToolbarOverflow
    {
        VerticalAlignment = VerticalAlignment.Center,
        Actions = new StackPanel
        {
            Spacing = 0d,
            Children =
            {
                Localized(new ToolbarAction
                {
                    [ToolbarAction.IconProperty] = Resource("NotebookIcon"),
                    [!ToolbarAction.CommandProperty] = new Binding("OpenEntryCommand"),
                }, ToolbarAction.TextProperty, "InvoiceOpenEntry", services),
                Localized(new ToolbarAction
                {
                    [ToolbarAction.IconProperty] = Resource("MergeIcon"),
                    [!Visual.IsVisibleProperty] = new Binding("CanJustifyOffMarket"),
                    [!ToolbarAction.CommandProperty] = new Binding("JustifyOffMarketCommand"),
                }, ToolbarAction.TextProperty, "ReconJustify", services),
                Localized(new ToolbarAction
                {
                    [ToolbarAction.IconProperty] = Resource("DocumentFileIcon"),
                    [!Visual.IsVisibleProperty] = new Binding("IsSale"),
                    [!ToolbarAction.CommandProperty] = new Binding("CopyNumberCommand"),
                }, ToolbarAction.TextProperty, "InvoiceCopyNumber", services),
                new ToolbarAction
                {
                    [ToolbarAction.IconProperty] = Resource("CancelIcon"),
                    IsDestructive = true,
                    [!Visual.IsVisibleProperty] = new Binding("CanCredit"),
                    [!ToolbarAction.CommandProperty] = new Binding("CreditCommand"),
                    [!ToolbarAction.TextProperty] = new Binding("CreditActionLabel"),
                },
            },
        },
    };

    /// <summary>
    /// Four tabs are built in a fixed order. Overview, Settlements and Entry get a vertical-only
    /// scroll wrapper; the reconciliation body is passed in unwrapped.
    /// </summary>
    private static ScrollableTabControl BuildTabs(IServiceProvider services)
    {
        // Built separately because it needs one more binding after Tab returns. Its body gets its
        // own DataContext from SituationsVm, so bindings inside it resolve against that object,
        // not the invoice view model.
        var reconciliation = Tab("Reconciliation", "MergeIcon", "Reconciliation",
            new InvoiceSituationsBody { [!StyledElement.DataContextProperty] = new Binding("SituationsVm") },
            services);
        // TabLayout.Available ties this tab to IsPurchase, so it is only offered for purchase
        // invoices.
        reconciliation[!TabLayout.AvailableProperty] = new Binding("IsPurchase");

        // Each TabItem carries the key set in Tab; the TabLayout options bound from TabStrip refer
        // to tabs by those keys, so renaming a key here also means changing it where TabStrip is
        // built.
        return new ScrollableTabControl
        {
            Classes = { "ContentHasNoMargin", "ButtonSpaceOnTheTopRightCorner" },
            [!TabLayout.OptionsProperty] = new Binding("TabStrip"),
            Items =
            {
                Tab("Overview", "OverviewIcon", "Overview", Scrollable(BuildOverviewContent(services)), services),
                Tab("Settlements", "ReceiptIcon", "InvoiceSettlements", Scrollable(BuildSettlementsContent(services)), services),
                Tab("Entry", "NotebookIcon", "Entry", Scrollable(BuildEntryContent(services)), services),
                reconciliation,
            },
        };
    }

    /// <summary>
    /// Sections from top to bottom: a missing-mentions banner, a credit-note link, a five-column
    /// header row, a shaded five-column totals row, a purchase-only order block, the line table and
    /// optional notes. The StackPanel keeps this order.
    /// </summary>
    private static StackPanel BuildOverviewContent(IServiceProvider services) => new StackPanel
    {
        [Layoutable.MarginProperty] = Resource("MarginPanelContent"),
        [StackPanel.SpacingProperty] = Resource("GapComfortable"),
        Children =
        {
            new Border
            {
                // The banner uses StringConverters.IsNotNullOrEmpty on MissingMentionsText, so
                // both null and "" hide it. The brushes use DynamicResourceExtension, so a theme
                // change recolors them, unlike values read once through Resource.
                [Border.CornerRadiusProperty] = Resource("CornerRadiusControl"),
                [Decorator.PaddingProperty] = Resource("PaddingControl"),
                [!Border.BackgroundProperty] = new DynamicResourceExtension("LightYellowBrush"),
                [!Visual.IsVisibleProperty] = new Binding("MissingMentionsText") { Converter = StringConverters.IsNotNullOrEmpty },
                Child = new StackPanel
                {
                    [StackPanel.SpacingProperty] = Resource("GapTight"),
                    Children =
                    {
                        new TextBlock
                        {
                            // The first line is the semibold summary. The second,
                            // MissingMentionsWhere, is hidden on its own when empty, so the banner
                            // can show the summary alone.
                            Classes = { "Meta" },
                            TextWrapping = TextWrapping.Wrap,
                            FontWeight = FontWeight.SemiBold,
                            [!TextBlock.TextProperty] = new Binding("MissingMentionsText"),
                        },
                        new TextBlock
                        {
                            Classes = { "Meta" },
                            TextWrapping = TextWrapping.Wrap,
                            [!Visual.IsVisibleProperty] = new Binding("MissingMentionsWhere") { Converter = StringConverters.IsNotNullOrEmpty },
                            [!TextBlock.TextProperty] = new Binding("MissingMentionsWhere"),
                        },
                    },
                },
            },
            new Button
            {
                Classes = { "EntityLink" },
                HorizontalAlignment = HorizontalAlignment.Left,
                [!Visual.IsVisibleProperty] = new Binding("HasCreditNote"),
                [!Button.CommandProperty] = new Binding("OpenCreditNoteCommand"),
                Content = new TextBlock { [!TextBlock.TextProperty] = new Binding("CreditNoteText") },
            },
            new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,*,*,*,*"),
                Children =
                {
                    Field(0, Label("Date", "Meta", services), Value("DateText", "Body")),
                    Field(1, Label("DueDate", "Meta", services), Value("DueDateText", "Body")),
                    Field(2,
                        new TextBlock { Classes = { "Meta" }, [!TextBlock.TextProperty] = new Binding("PartyLabel") },
                        new Button
                        {
                            Classes = { "EntityLink" },
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            HorizontalContentAlignment = HorizontalAlignment.Left,
                            [Layoutable.MarginProperty] = Resource("GapComfortableRight"),
                            [!ToolTip.TipProperty] = new Binding("PartyName"),
                            [!Button.CommandProperty] = new Binding("OpenPartyCommand"),
                            Content = new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("PartyName"),
                                TextTrimming = TextTrimming.CharacterEllipsis,
                            },
                        }),
                    Field(3, Label("Nif", "Meta", services), Value("PartyNif", "Body", trimmed: true)),
                    Field(4, Label("SupplierInvoiceNumber", "Meta", services), Value("SupplierReference", "Body", trimmed: true), "HasSupplierReference"),
                },
            },
            new Border
            {
                [Border.CornerRadiusProperty] = Resource("CornerRadiusControl"),
                [Decorator.PaddingProperty] = Resource("PaddingRoomy"),
                [!Border.BackgroundProperty] = new DynamicResourceExtension("GrayBackgroundBrush2"),
                Child = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,*,*,*,*"),
                    Children =
                    {
                        Field(0, Label("TotalExclTax", "Micro", services), Value("TotalExclTaxText", "BodyStrong")),
                        Field(1, Label("Vat", "Micro", services), Value("TotalVatText", "BodyStrong")),
                        Field(2, Label("TotalInclTax", "Micro", services), Value("TotalInclTaxText", "BodyStrong")),
                        Field(3, Label("DuePaid", "Micro", services), Value("PaidText", "BodyStrong")),
                        Field(4, Label("Outstanding", "Micro", services), Value("OutstandingText", "BodyStrong"), "ShowsOutstanding"),
                    },
                },
            },
            new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*"),
                [!Visual.IsVisibleProperty] = new Binding("IsPurchase"),
                [Grid.ColumnSpacingProperty] = Resource("GapGroup"),
                Children =
                {
                    new StackPanel
                    {
                        // The purchase-order column shows either the order link (HasOrder) or the
                        // localized "no order" text (!HasOrder). The two flags are opposites, so
                        // exactly one of the two shows.
                        [Grid.ColumnProperty] = 0,
                        [StackPanel.SpacingProperty] = Resource("GapTight"),
                        Children =
                        {
                            Label("PurchaseOrder", "Meta", services),
                            new Button
                            {
                                Classes = { "EntityLink" },
                                HorizontalContentAlignment = HorizontalAlignment.Left,
                                [!Visual.IsVisibleProperty] = new Binding("HasOrder"),
                                [!Button.CommandProperty] = new Binding("OpenOrderCommand"),
                                Content = new TextBlock { [!TextBlock.TextProperty] = new Binding("OrderNumber") },
                            },
                            Localized(new TextBlock
                            {
                                Classes = { "Body" },
                                [!Visual.IsVisibleProperty] = new Binding("!HasOrder"),
                            }, TextBlock.TextProperty, "ReconNoOrder", services),
                        },
                    },
                    Field(1,
                        Label("ReconOffMarket", "Meta", services),
                        new TextBlock
                        {
                            Classes = { "Body" },
                            [!TextBlock.TextProperty] = new Binding("OffMarketReason"),
                            TextWrapping = TextWrapping.Wrap,
                        },
                        "IsOffMarket"),
                },
            },
            new Border
            {
                [Border.CornerRadiusProperty] = Resource("CornerRadiusControl"),
                [Decorator.PaddingProperty] = Resource("PaddingSnug"),
                [!Border.BorderBrushProperty] = new DynamicResourceExtension("DefaultBorderBrush"),
                [Border.BorderThicknessProperty] = Resource("BorderThin"),
                Child = new StackPanel
                {
                    [StackPanel.SpacingProperty] = Resource("GapTight"),
                    Children =
                    {
                        new Grid
                        {
                            // Designation takes the remaining width; the other four columns are
                            // fixed at 110, 130, 70 and 140. Rows from BuildLineRowTemplate appear
                            // under these headers, which line up with them only if that template
                            // uses the same column widths.
                            ColumnDefinitions = new ColumnDefinitions("*,110,130,70,140"),
                            Children =
                            {
                                ColumnHeader(0, "Designation", services),
                                ColumnHeader(1, "Quantity", services, alignRight: true),
                                ColumnHeader(2, "UnitPrice", services, alignRight: true),
                                ColumnHeader(3, "Vat", services, alignRight: true),
                                ColumnHeader(4, "TotalInclTax", services, alignRight: true),
                            },
                        },
                        new ItemsControl
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Lines"),
                            ItemTemplate = new FuncDataTemplate<InvoiceSheetLineRow>((_, _) => BuildLineRowTemplate(services)),
                        },
                    },
                },
            },
            new StackPanel
            {
                [StackPanel.SpacingProperty] = Resource("GapTight"),
                [!Visual.IsVisibleProperty] = new Binding("HasNotes"),
                Children =
                {
                    Label("Notes", "Meta", services),
                    new TextBlock
                    {
                        Classes = { "Body" },
                        [!TextBlock.TextProperty] = new Binding("Notes"),
                        TextWrapping = TextWrapping.Wrap,
                    },
                },
            },
        },
    };

    /// <summary>
    /// The empty state shows when HasSettlements is false, and the header grid shows when it is
    /// true, so only one of the two appears at a time. The last header column (44) has no header
    /// text. Data columns use Auto with explicit header widths, e.g. 110 for the date, so the
    /// header cells keep fixed sizes.
    /// </summary>
    private static StackPanel BuildSettlementsContent(IServiceProvider services) => new StackPanel
    {
        [Layoutable.MarginProperty] = Resource("MarginPanelContent"),
        [StackPanel.SpacingProperty] = Resource("GapDefault"),
        Children =
        {
            Empty("!HasSettlements", "InvoiceSettlementNone", "InvoiceSettlementNoneHint", services),
            new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto,Auto,44"),
                [!Visual.IsVisibleProperty] = new Binding("HasSettlements"),
                Children =
                {
                    ColumnHeader(0, "Date", services, width: 110d),
                    ColumnHeader(1, "PaymentMethod", services, width: 110d),
                    ColumnHeader(2, "Reference", services),
                    ColumnHeader(3, "InvoiceAmountReceived", services, alignRight: true, width: 130d),
                    ColumnHeader(4, "InvoiceSettledAmount", services, alignRight: true, width: 130d),
                },
            },
            new ItemsControl
            {
                [!ItemsControl.ItemsSourceProperty] = new Binding("Settlements"),
                ItemTemplate = new FuncDataTemplate<InvoiceSettlementRow>((_, _) => BuildSettlementRowTemplate(services)),
            },
        },
    };

    /// <summary>
    /// Same pattern as the settlements tab without a header row: the empty state shows while
    /// HasEntries is false, above an ItemsControl over Entries.
    /// </summary>
    private static StackPanel BuildEntryContent(IServiceProvider services) => new StackPanel
    {
        [Layoutable.MarginProperty] = Resource("MarginPanelContent"),
        [StackPanel.SpacingProperty] = Resource("GapDefault"),
        Children =
        {
            Empty("!HasEntries", "InvoiceEntryNone", "InvoiceEntryNoneHint", services),
            new ItemsControl
            {
                [!ItemsControl.ItemsSourceProperty] = new Binding("Entries"),
                ItemTemplate = new FuncDataTemplate<InvoiceEntryRow>((_, _) => BuildEntryRowTemplate(services)),
            },
        },
    };

    /// <summary>
    /// The key names the tab for TabLayout, the icon key is resolved through Resource, and the
    /// header key is localized. The content is wrapped in a LazyLoadingPanel.
    /// </summary>
    private static TabItem Tab(string key, string iconKey, string headerKey, Control content, IServiceProvider services)
    {
        var tab = new TabItem();
        // TabLayout is an attached property, so the key is stored on the TabItem itself rather
        // than in a separate table.
        TabLayout.SetKey(tab, key);
        tab.Header = Localized(new TabHeader { [TabHeader.IconProperty] = Resource(iconKey) }, TabHeader.TextProperty, headerKey, services);
        // The LazyLoadingPanel sits between the tab and its content, so every tab built here,
        // reconciliation included, goes through it.
        tab.Content = new LazyLoadingPanel { Content = content };
        return tab;
    }

    /// <summary>
    /// Horizontal scrolling is disabled, so content is measured against the viewport width and can
    /// wrap or trim, as the text blocks above are set to do.
    /// </summary>
    private static ScrollViewer Scrollable(Control content) => new ScrollViewer
    {
        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        Content = content,
    };

    /// <summary>
    /// visibleWhen is a binding path that may begin with "!" to negate it, e.g. "!HasSettlements".
    /// Loading, error and retry bind to the same view model members as the page shell, so the empty
    /// state reflects the same load status.
    /// </summary>
    private static EmptyState Empty(string visibleWhen, string messageKey, string hintKey, IServiceProvider services)
    {
        var state = new EmptyState
        {
            [!Visual.IsVisibleProperty] = new Binding(visibleWhen),
            [!EmptyState.IsLoadingProperty] = new Binding("!IsLoaded"),
            [!EmptyState.ErrorProperty] = new Binding("LoadErrorText"),
            [!EmptyState.RetryCommandProperty] = new Binding("ReloadCommand"),
        };
        // Localized returns the same instance it was given, so both calls configure this one
        // EmptyState; the second return value is that same object.
        Localized(state, EmptyState.MessageProperty, messageKey, services);
        return Localized(state, EmptyState.HintProperty, hintKey, services);
    }

    /// <summary>
    /// Places the label above the value in the given Grid column. With visibleWhen null, no
    /// visibility binding is made and the field stays visible.
    /// </summary>
    private static StackPanel Field(int column, Control label, Control value, string? visibleWhen = null)
    {
        var field = new StackPanel
        {
            [Grid.ColumnProperty] = column,
            [StackPanel.SpacingProperty] = Resource("GapTight"),
            Children = { label, value },
        };
        // The binding is added only when a path is given; e.g. Field(4, ..., "ShowsOutstanding")
        // hides the outstanding total while that flag is false.
        if (visibleWhen != null)
            field[!Visual.IsVisibleProperty] = new Binding(visibleWhen);
        return field;
    }

    /// <summary>
    /// The text is never bound by path to the view model; it comes only from the localization key.
    /// </summary>
    private static TextBlock Label(string key, string cssClass, IServiceProvider services) =>
        Localized(new TextBlock { Classes = { cssClass } }, TextBlock.TextProperty, key, services);

    /// <summary>
    /// Binds the text to a view model path and applies a style class. Trimming is opt-in, so
    /// untrimmed values may be clipped by their column, without an ellipsis.
    /// </summary>
    private static TextBlock Value(string path, string cssClass, bool trimmed = false)
    {
        var value = new TextBlock
        {
            Classes = { cssClass },
            [!TextBlock.TextProperty] = new Binding(path),
        };
        // Ellipsis trimming only takes effect when the width is constrained, as in the star
        // columns of the grids above.
        if (trimmed)
            value.TextTrimming = TextTrimming.CharacterEllipsis;
        return value;
    }

    /// <summary>
    /// The width default of double.NaN leaves the header unsized, so it follows its column; a
    /// caller passing 110 fixes it at 110. alignRight only changes the text alignment inside the
    /// cell.
    /// </summary>
    private static TextBlock ColumnHeader(int column, string key, IServiceProvider services, bool alignRight = false, double width = double.NaN)
    {
        var header = new TextBlock
        {
            [Grid.ColumnProperty] = column,
            Classes = { "Micro" },
            Width = width,
        };
        if (alignRight)
            header.TextAlignment = TextAlignment.Right;
        return Localized(header, TextBlock.TextProperty, key, services);
    }

    /// <summary>
    /// Shows a geometry resource at 16 pixels high inside a Viewbox, with Stretch.Uniform keeping
    /// the shape's proportions at any source size.
    /// </summary>
    private static Viewbox Icon(string resourceKey) => new Viewbox
    {
        Height = 16d,
        Child = new Path
        {
            [Path.DataProperty] = Resource(resourceKey),
            Stretch = Stretch.Uniform,
        },
    };

    /// <summary>
    /// Reads a resource once from the application, with no subscription to later changes. It yields
    /// null when there is no current Application.
    /// </summary>
    private static object? Resource(string key) => Application.Current?.FindResource(key);

    /// <summary>
    /// Returns the target itself, so calls can be nested inside object initializers as above. The
    /// property must belong to the target's type or be an attached property it accepts.
    /// </summary>
    private static T Localized<T>(T target, AvaloniaProperty property, string key, IServiceProvider services) where T : AvaloniaObject
    {
        // The extension is asked for its value with the provided services; depending on the key
        // and services, it can return either a binding or a plain value.
        var value = new LanguageLocalizeExtension(key).ProvideValue(services);
        // A returned binding is attached so the text can follow changes from the localization
        // source; any other value is written once, and a later change of language does not update
        // it.
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
        return target;
    }
}
