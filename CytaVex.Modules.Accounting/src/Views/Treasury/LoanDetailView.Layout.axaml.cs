/*
 * Builds the loan sheet entirely in code. InitializeComponent creates a DetailPageShell, binds its
 * title, loading, error, retry, close and tab options to the view model, and then fills its meta,
 * status, action, overflow and content slots from the Build methods. Every value and command is
 * bound by a property path string on the DataContext, so a renamed view-model property is not
 * caught when the code is built. Resources are looked up once, at build time, through
 * FindStaticResource. Texts go through Localize, which lets code get from
 * LanguageLocalizeExtension the same localized value that markup would.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Behaviors;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Accounting.ViewModels.Treasury;

namespace CytaVex.Modules.Accounting.Views.Treasury;

/// <summary>
/// Emprunt bancaire — fiche au format canonique (shell, onglets, état
/// vide / erreur / chargement). Onglets Aperçu, Échéancier et Mouvements, chacun dans un
/// <see cref="LazyLoadingPanel"/>. Toolbar d'en-tête : Comptabiliser l'échéance,
/// Rembourser par anticipation, Éditer ; overflow : Ouvrir le compte bancaire,
/// Exporter l'échéancier. StatusLabel → StatusBgKey/StatusFgKey via KeyToBrush.
/// </summary>
public partial class LoanDetailView : ReactiveUserControl<LoanDetailViewModel>
{
    /// <summary>
    /// The width comes from the PanelWidthWide resource and is read once here, so later changes to
    /// that resource are not picked up.
    /// </summary>
    private void InitializeComponent()
    {
        VerticalAlignment = VerticalAlignment.Stretch;
        SetValue(WidthProperty, FindStaticResource("PanelWidthWide"));

        var shell = new DetailPageShell();
        Content = shell;
        shell.Bind(DetailPageShell.TitleProperty, new Binding("Title"));
        shell.Bind(DetailPageShell.IsLoadingProperty, new Binding("!IsLoaded"));
        shell.Bind(DetailPageShell.LoadErrorProperty, new Binding("LoadErrorText"));
        shell.Bind(DetailPageShell.RetryCommandProperty, new Binding("ReloadCommand"));
        shell.Bind(DetailPageShell.CloseCommandProperty, new Binding("CloseCommand"));
        shell.Bind(DetailPageShell.TabLayoutProperty, new Binding("TabStrip"));

        var subtitle = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        subtitle.Classes.Add("Meta");
        subtitle.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
        shell.Meta = subtitle;

        shell.States = BuildStatusChip();
        shell.Actions = BuildHeaderActions();
        shell.Overflow = BuildOverflow();
        shell.PageContent = BuildPageContent();
    }

    private Control BuildStatusChip()
    {
        // One KeyToBrush converter turns both status keys into brushes; if that resource is
        // missing, the as-cast yields null and the keys are bound without conversion.
        var converter = FindStaticResource("KeyToBrush") as IValueConverter;

        var label = new TextBlock();
        label.Classes.Add("Micro");
        label.Bind(TextBlock.ForegroundProperty, new Binding("StatusFgKey") { Converter = converter });
        label.Bind(TextBlock.TextProperty, new Binding("StatusLabel"));

        var chip = new Border { VerticalAlignment = VerticalAlignment.Center, Child = label };
        chip.Classes.Add("Chip");
        chip.Bind(IsVisibleProperty, new Binding("HasLoan"));
        chip.Bind(Border.BackgroundProperty, new Binding("StatusBgKey") { Converter = converter });
        return chip;
    }

    private Control BuildHeaderActions()
    {
        // Unlike the icon-only header actions added after it, posting the due instalment is a
        // labelled Secondary button.
        var postDue = new Button();
        postDue.Classes.Add("Secondary");
        postDue.Bind(IsVisibleProperty, new Binding("CanPostDue"));
        postDue.Bind(Button.CommandProperty, new Binding("PostDueCommand"));
        Localize(postDue, ContentControl.ContentProperty, "LoanPostDue");

        // The order in which children are added is the left-to-right order of the header actions:
        // post due, early repayment, then edit.
        var actions = Stack("GapDefault");
        actions.Orientation = Orientation.Horizontal;
        actions.VerticalAlignment = VerticalAlignment.Center;
        actions.Children.Add(postDue);
        actions.Children.Add(HeaderAction("CanRepayEarly", "RepayEarlyCommand", "LoanEarlyRepaymentTitle", "CashierIcon"));
        actions.Children.Add(HeaderAction("CanEdit", "EditCommand", "Edit", "EditUnfilledIcon"));
        return actions;
    }

    /// <summary>
    /// Builds an icon-only button. The geometry resource named by iconKey fills a Path scaled
    /// uniformly into a 16-pixel-high Viewbox, and the localized text becomes its tooltip. For
    /// example, ("CanEdit", "EditCommand", "Edit", "EditUnfilledIcon") gives the edit button, which
    /// is visible only while CanEdit is true.
    /// </summary>
    private Button HeaderAction(string visiblePath, string commandPath, string tipKey, string iconKey)
    {
        var icon = new Avalonia.Controls.Shapes.Path { Stretch = Stretch.Uniform };
        icon.SetValue(Avalonia.Controls.Shapes.Path.DataProperty, FindStaticResource(iconKey));

        var button = new Button { Content = new Viewbox { Height = 16, Child = icon } };
        button.Classes.Add("HeaderAction");
        button.Bind(IsVisibleProperty, new Binding(visiblePath));
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        Localize(button, ToolTip.TipProperty, tipKey);
        return button;
    }

    private Control BuildOverflow()
    {
        var openBankAccount = ToolbarItem("BuildingIcon", "OpenBankAccountCommand", "LoanOpenBankAccount");
        // Opening the bank account shows only while HasBankAccount is true; the export item added
        // next has no visibility binding and always shows.
        openBankAccount.Bind(IsVisibleProperty, new Binding("HasBankAccount"));

        var items = new StackPanel { Spacing = 0 };
        items.Children.Add(openBankAccount);
        items.Children.Add(ToolbarItem("SaveIcon", "ExportScheduleCommand", "LoanExportSchedule"));

        return new ToolbarOverflow { VerticalAlignment = VerticalAlignment.Center, Actions = items };
    }

    /// <summary>
    /// Builds an overflow entry with a static icon resource, a command bound by path and a
    /// localized text.
    /// </summary>
    private ToolbarAction ToolbarItem(string iconKey, string commandPath, string textKey)
    {
        var action = new ToolbarAction();
        action.SetValue(ToolbarAction.IconProperty, FindStaticResource(iconKey));
        action.Bind(ToolbarAction.CommandProperty, new Binding(commandPath));
        Localize(action, ToolbarAction.TextProperty, textKey);
        return action;
    }

    /// <summary>
    /// The empty state and the tabs share the single cell of this Grid and are bound to opposite
    /// values of HasLoan, so only one of them is visible at a time.
    /// </summary>
    private Control BuildPageContent()
    {
        var tabs = new ScrollableTabControl();
        tabs.Bind(IsVisibleProperty, new Binding("HasLoan"));
        tabs.Classes.Add("ContentHasNoMargin");
        tabs.Classes.Add("ButtonSpaceOnTheTopRightCorner");
        tabs.Bind(TabLayout.OptionsProperty, new Binding("TabStrip"));
        // The first arguments, "Overview", "Schedule" and "Movements", are the keys attached to
        // the tabs through TabLayout.SetKey.
        tabs.Items.Add(Tab("Overview", "OverviewIcon", "Overview", BuildOverviewTab()));
        tabs.Items.Add(Tab("Schedule", "CalenderIcon", "LoanSchedule", BuildScheduleGrid()));
        tabs.Items.Add(Tab("Movements", "ReceiptIcon", "LoanMovements", BuildMovementsTab()));

        var page = new Grid();
        page.Children.Add(EmptyStateFor("!HasLoan", "LoanGone", "LoanGoneHint"));
        page.Children.Add(tabs);
        return page;
    }

    /// <summary>
    /// Wraps the tab's content in a LazyLoadingPanel, gives the header an icon resource and
    /// localized text, and attaches the key with TabLayout.SetKey.
    /// </summary>
    private TabItem Tab(string key, string iconKey, string textKey, Control content)
    {
        var header = new TabHeader();
        header.SetValue(TabHeader.IconProperty, FindStaticResource(iconKey));
        Localize(header, TabHeader.TextProperty, textKey);

        var tab = new TabItem { Header = header, Content = new LazyLoadingPanel { Content = content } };
        TabLayout.SetKey(tab, key);
        return tab;
    }

    /// <summary>
    /// Besides the visibility path it is given, such as "!HasLoan", it binds to the same IsLoaded
    /// and LoadErrorText as the shell, so the empty state also reflects loading and load errors.
    /// </summary>
    private static EmptyState EmptyStateFor(string visiblePath, string messageKey, string hintKey)
    {
        var state = new EmptyState();
        state.Bind(IsVisibleProperty, new Binding(visiblePath));
        state.Bind(EmptyState.IsLoadingProperty, new Binding("!IsLoaded"));
        state.Bind(EmptyState.ErrorProperty, new Binding("LoadErrorText"));
        Localize(state, EmptyState.MessageProperty, messageKey);
        Localize(state, EmptyState.HintProperty, hintKey);
        return state;
    }

    /// <summary>
    /// Stacks the outstanding amount with its progress row, then two rows of three figures, a
    /// separator, the loan terms in two rows, and finally the optional effect, the guarantees and
    /// the notes. Parts bound to a Has flag hide when the flag is false, but the guarantees field
    /// is always shown.
    /// </summary>
    private Control BuildOverviewTab()
    {
        var progress = Text("Meta", "InstalmentsProgressText");
        progress.VerticalAlignment = VerticalAlignment.Center;

        var unposted = new Border { VerticalAlignment = VerticalAlignment.Center, Child = Text("Micro", "UnpostedText") };
        unposted.Classes.Add("Chip");
        unposted.Classes.Add("ChipWarn");
        unposted.Bind(IsVisibleProperty, new Binding("HasUnposted"));

        var progressRow = Stack("GapDefault");
        progressRow.Orientation = Orientation.Horizontal;
        progressRow.Children.Add(progress);
        progressRow.Children.Add(unposted);

        var outstanding = Stack("GapTight");
        outstanding.Children.Add(Label("Micro", "LoanOutstanding"));
        outstanding.Children.Add(Text("StatValue", "OutstandingText"));
        outstanding.Children.Add(progressRow);

        var earlyRepaid = Field("LoanEarlyRepaidTotal", "EarlyRepaymentsTotalText");
        earlyRepaid.Bind(IsVisibleProperty, new Binding("HasEarlyRepayments"));

        // The separator is a 1-pixel line at 25% opacity. Unlike the static lookups,
        // DefaultBorderBrush is bound as a dynamic resource, so the line follows later changes to
        // that brush.
        var separator = new Border { Height = 1, Opacity = 0.25 };
        separator.SetValue(MarginProperty, FindStaticResource("GapTightY"));
        separator.Bind(Border.BackgroundProperty, new DynamicResourceExtension("DefaultBorderBrush"));

        var repaymentEffect = Text("Meta", "RepaymentEffectText", wrap: true);
        repaymentEffect.Bind(IsVisibleProperty, new Binding("HasRepaymentEffect"));

        var notes = Field("Notes", "NotesText", wrap: true);
        notes.Bind(IsVisibleProperty, new Binding("HasNotes"));

        var content = Stack("GapComfortable");
        content.SetValue(MarginProperty, FindStaticResource("MarginPanelContent"));
        content.Children.Add(outstanding);
        content.Children.Add(Columns(
            Field("LoanNextInstalment", "NextInstalmentText", "BodyStrong"),
            Field("LoanPrincipalRepaid", "PrincipalRepaidText"),
            Field("LoanInterestPaid", "InterestPaidText")));
        content.Children.Add(Columns(
            Field("LoanTotalCost", "TotalInterestText"),
            Field("LoanLastInstalment", "LastInstalmentText"),
            earlyRepaid));
        content.Children.Add(separator);
        content.Children.Add(Label("BodyStrong", "LoanTerms"));
        content.Children.Add(Columns(
            Field("LoanBank", "BankNameText", trim: true),
            Field("LoanBankAccount", "BankAccountText", trim: true),
            Field("LoanStartDate", "StartDateText")));
        content.Children.Add(Columns(
            Field("LoanPrincipal", "PrincipalText"),
            Field("LoanRate", "RateText"),
            Field("LoanTerm", "TermText"),
            Field("LoanDeferralKind", "DeferralKindText", trim: true)));
        content.Children.Add(repaymentEffect);
        content.Children.Add(Field("LoanGuarantees", "GuaranteesText", wrap: true));
        content.Children.Add(notes);

        // Turning off horizontal scrolling bounds the content's width, which the wrapping and
        // trimming set on fields need in order to take effect.
        return new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = content,
        };
    }

    /// <summary>
    /// Each column gets a star share of the width. The eight shares add up to 9.35, so the literal,
    /// unlocalized "N°" column gets 0.7 / 9.35, about 7.5% of the width. When there is no schedule
    /// the grid is hidden and no empty state takes its place.
    /// </summary>
    private Control BuildScheduleGrid()
    {
        var grid = new DataGrid { IsReadOnly = true };
        grid.Bind(IsVisibleProperty, new Binding("HasSchedule"));
        grid.Bind(DataGrid.ItemsSourceProperty, new Binding("Schedule"));
        grid.Columns.Add(new DataGridTextColumn
        {
            Header = "N°",
            Width = new DataGridLength(0.7, DataGridLengthUnitType.Star),
            Binding = new Binding("Number"),
        });
        grid.Columns.Add(TextColumn("Date", 1.1, "DateText"));
        grid.Columns.Add(TextColumn("LoanOpening", 1.3, "OpeningText"));
        grid.Columns.Add(TextColumn("LoanInterest", 1.1, "InterestText"));
        grid.Columns.Add(TextColumn("LoanPrincipalPart", 1.45, "PrincipalText"));
        grid.Columns.Add(TextColumn("LoanTotal", 1.2, "TotalText"));
        grid.Columns.Add(TextColumn("LoanClosing", 1.3, "ClosingText"));

        var status = new DataGridTemplateColumn
        {
            Width = new DataGridLength(1.2, DataGridLengthUnitType.Star),
            CellTemplate = new FuncDataTemplate<LoanScheduleRow>((_, _) => BuildScheduleStatusCell()),
        };
        Localize(status, DataGridColumn.HeaderProperty, "Status");
        grid.Columns.Add(status);
        return grid;
    }

    /// <summary>The state of a due in the schedule: its text in the colour of its state.</summary>
    private Control BuildScheduleStatusCell()
    {
        var label = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        label.Bind(TextBlock.TextProperty, new Binding("StateText"));
        // KeyToBrush is looked up again for every cell, because the template runs once per row.
        label.Bind(TextBlock.ForegroundProperty, new Binding("StateBrushKey") { Converter = FindStaticResource("KeyToBrush") as IValueConverter });
        return label;
    }

    /// <summary>
    /// The widths 1 : 2.6 : 1.4 add up to 5, giving date, nature and amount 20%, 52% and 28% of the
    /// width. The empty state behind the grid shows when HasMovements is false, and through its
    /// shared bindings it also shows loading and errors.
    /// </summary>
    private Control BuildMovementsTab()
    {
        var grid = new DataGrid { IsReadOnly = true };
        grid.Bind(IsVisibleProperty, new Binding("HasMovements"));
        grid.Bind(DataGrid.ItemsSourceProperty, new Binding("Movements"));
        grid.Columns.Add(TextColumn("Date", 1, "DateText"));
        grid.Columns.Add(TextColumn("Nature", 2.6, "Nature"));
        grid.Columns.Add(TextColumn("Amount", 1.4, "AmountText"));

        var panel = new Grid();
        panel.Children.Add(EmptyStateFor("!HasMovements", "LoanNoMovements", "LoanNoMovementsHint"));
        panel.Children.Add(grid);
        return panel;
    }

    /// <summary>
    /// Builds a read-only text column with a star width and a header localized through Localize.
    /// </summary>
    private static DataGridTextColumn TextColumn(string headerKey, double width, string path)
    {
        var column = new DataGridTextColumn
        {
            Width = new DataGridLength(width, DataGridLengthUnitType.Star),
            Binding = new Binding(path),
        };
        Localize(column, DataGridColumn.HeaderProperty, headerKey);
        return column;
    }

    /// <summary>
    /// Adds one equal star column per cell, placed in argument order, so four cells each get a
    /// quarter of the width after the GapDefault spacing is taken out.
    /// </summary>
    private Grid Columns(params Control[] cells)
    {
        var grid = new Grid();
        for (var i = 0; i < cells.Length; i++)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
            Grid.SetColumn(cells[i], i);
            grid.Children.Add(cells[i]);
        }
        grid.SetValue(Grid.ColumnSpacingProperty, FindStaticResource("GapDefault"));
        return grid;
    }

    /// <summary>
    /// Builds a Micro label above a bound value. trim adds an ellipsis and wrap allows line breaks,
    /// and the two can be set together.
    /// </summary>
    private StackPanel Field(string labelKey, string valuePath, string valueClass = "Body", bool trim = false, bool wrap = false)
    {
        var value = Text(valueClass, valuePath, wrap);
        if (trim)
            value.TextTrimming = TextTrimming.CharacterEllipsis;

        var field = Stack("GapTight");
        field.Children.Add(Label("Micro", labelKey));
        field.Children.Add(value);
        return field;
    }

    /// <summary>
    /// Spacing comes from a resource key such as GapTight or GapComfortable and is read once.
    /// </summary>
    private StackPanel Stack(string spacingKey)
    {
        var panel = new StackPanel();
        panel.SetValue(StackPanel.SpacingProperty, FindStaticResource(spacingKey));
        return panel;
    }

    private static TextBlock Label(string cssClass, string key)
    {
        var label = new TextBlock();
        label.Classes.Add(cssClass);
        Localize(label, TextBlock.TextProperty, key);
        return label;
    }

    private static TextBlock Text(string cssClass, string path, bool wrap = false)
    {
        var text = new TextBlock();
        text.Classes.Add(cssClass);
        if (wrap)
            text.TextWrapping = TextWrapping.Wrap;
        text.Bind(TextBlock.TextProperty, new Binding(path));
        return text;
    }

    /// <summary>
    /// This control's own lookup runs first and the application's resources come next. Null comes
    /// back when neither has the key.
    /// </summary>
    private object? FindStaticResource(string key)
    {
        if (this.TryFindResource(key, out var value))
            return value;
        return Application.Current is { } app && app.TryFindResource(key, out value) ? value : null;
    }

    /// <summary>
    /// If the extension yields a binding, it is bound so the text follows language changes; any
    /// other value is set once as a fixed value.
    /// </summary>
    private static void Localize(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        var value = new LanguageLocalizeExtension(key).ProvideValue(new ValueTarget(target, property));
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }

    /// <summary>
    /// A minimal service provider that hands the markup extension the target object and property it
    /// needs. It answers only IProvideValueTarget and returns null for every other service type.
    /// </summary>
    private sealed class ValueTarget : IServiceProvider, IProvideValueTarget
    {
        public ValueTarget(object targetObject, object targetProperty)
        {
            TargetObject = targetObject;
            TargetProperty = targetProperty;
        }

        public object TargetObject { get; }

        public object TargetProperty { get; }

        /// <summary>
        /// Returning this for IProvideValueTarget is how ProvideValue learns which object and
        /// property it is producing a value for.
        /// </summary>
        public object? GetService(Type serviceType) =>
            serviceType == typeof(IProvideValueTarget) ? this : null;
    }
}
