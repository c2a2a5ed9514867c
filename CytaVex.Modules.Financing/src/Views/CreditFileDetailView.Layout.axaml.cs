/*
 * Builds the credit file detail view's control tree in code rather than in markup. A
 * DetailPageShell holds the title, loading and error state, status chips, the edit and overflow
 * actions, and a page body. Every binding resolves against the view model through the data
 * context. Helpers create repeated pieces such as toolbar actions, chip buttons, separators and
 * error boxes. Resources are looked up on the current application, and localized text comes from a
 * markup extension that is given a small value target in place of XAML's service provider.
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
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Financing.ViewModels;
using Path = Avalonia.Controls.Shapes.Path;

namespace CytaVex.Modules.Financing.Views;

// Detail of one opened credit file.
public partial class CreditFileDetailView : ReactiveUserControl<CreditFileDetailViewModel>
{
    /// <summary>
    /// The empty state and the scroller share one grid cell, and HasFile shows exactly one of them.
    /// Paths that start with '!' bind the negated value.
    /// </summary>
    private void InitializeComponent()
    {
        VerticalAlignment = VerticalAlignment.Stretch;
        Apply(this, WidthProperty, StaticResource("PanelWidthMedium"));

        var shell = new DetailPageShell();
        shell.Bind(DetailPageShell.TitleProperty, new Binding("Title"));
        shell.Bind(DetailPageShell.IsLoadingProperty, new Binding("!IsLoaded"));
        shell.Bind(DetailPageShell.LoadErrorProperty, new Binding("LoadErrorText"));
        shell.Bind(DetailPageShell.RetryCommandProperty, new Binding("ReloadCommand"));
        shell.Bind(DetailPageShell.CloseCommandProperty, new Binding("CloseCommand"));
        Content = shell;

        // Header meta line
        var saleText = new TextBlock();
        saleText.Bind(TextBlock.TextProperty, new Binding("SaleText"));
        saleText.Classes.Add("Meta");
        saleText.TextTrimming = TextTrimming.CharacterEllipsis;
        shell.Meta = saleText;

        // Status chips
        var states = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center
        };
        Apply(states, StackPanel.SpacingProperty, StaticResource("GapTight"));

        var statusChip = new Border();
        statusChip.Classes.Add("Chip");
        statusChip.Bind(IsVisibleProperty, new Binding("HasFile"));
        var statusText = new TextBlock();
        statusText.Classes.Add("Micro");
        statusText.Bind(TextBlock.TextProperty, new Binding("StatusLabel"));
        statusChip.Child = statusText;
        states.Children.Add(statusChip);

        var readyChip = new Border();
        readyChip.Classes.Add("Chip");
        readyChip.Classes.Add("ChipOk");
        readyChip.Bind(IsVisibleProperty, new Binding("IsReadyToDeposit"));
        var readyText = new TextBlock();
        readyText.Classes.Add("Micro");
        Localize(readyText, TextBlock.TextProperty, "CreditFileReadyToDeposit");
        readyChip.Child = readyText;
        states.Children.Add(readyChip);

        shell.States = states;

        // Header action
        var editButton = new Button();
        editButton.Classes.Add("HeaderAction");
        editButton.Bind(IsVisibleProperty, new Binding("CanEdit"));
        editButton.Bind(Button.CommandProperty, new Binding("EditCommand"));
        Localize(editButton, ToolTip.TipProperty, "Edit");
        var editIcon = new Path();
        Apply(editIcon, Path.DataProperty, StaticResource("EditUnfilledIcon"));
        editIcon.Stretch = Stretch.Uniform;
        editButton.Content = new Viewbox { Height = 16, Child = editIcon };
        shell.Actions = editButton;

        // Overflow menu
        var overflow = new ToolbarOverflow { VerticalAlignment = VerticalAlignment.Center };
        var overflowActions = new StackPanel { Spacing = 0 };
        overflowActions.Children.Add(CreateToolbarAction("PrintIcon", "CanRemind", "ReminderLetterCommand", "CreditFileReminderLetter"));
        overflowActions.Children.Add(CreateToolbarAction("RotateIcon", "CanRedeposit", "RedepositCommand", "CreditFileRedeposit"));
        overflow.Actions = overflowActions;
        shell.Overflow = overflow;

        // Page content
        var page = new Grid();

        var gone = new EmptyState();
        gone.Bind(IsVisibleProperty, new Binding("!HasFile"));
        gone.Bind(EmptyState.IsLoadingProperty, new Binding("!IsLoaded"));
        gone.Bind(EmptyState.ErrorProperty, new Binding("LoadErrorText"));
        Localize(gone, EmptyState.MessageProperty, "CreditFileGone");
        Localize(gone, EmptyState.HintProperty, "CreditFileGoneHint");
        page.Children.Add(gone);

        var scroller = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled };
        scroller.Bind(IsVisibleProperty, new Binding("HasFile"));
        var body = new StackPanel { Margin = new Thickness(16, 4, 16, 8) };
        Apply(body, StackPanel.SpacingProperty, StaticResource("GapComfortable"));
        scroller.Content = body;
        page.Children.Add(scroller);

        var amountsText = new TextBlock();
        amountsText.Classes.Add("Meta");
        amountsText.Bind(TextBlock.TextProperty, new Binding("AmountsText"));
        amountsText.TextWrapping = TextWrapping.Wrap;
        body.Children.Add(amountsText);

        var advisorText = new TextBlock();
        advisorText.Classes.Add("Meta");
        advisorText.Bind(IsVisibleProperty, new Binding("HasAdvisor"));
        advisorText.Bind(TextBlock.TextProperty, new Binding("AdvisorText"));
        body.Children.Add(advisorText);

        var rejectionBox = new Border();
        Apply(rejectionBox, Border.CornerRadiusProperty, StaticResource("CornerRadiusControl"));
        Apply(rejectionBox, Border.PaddingProperty, StaticResource("PaddingChip"));
        rejectionBox.Bind(IsVisibleProperty, new Binding("IsRejected"));
        rejectionBox.Bind(Border.BackgroundProperty, new DynamicResourceExtension("WhiteSmokeBrush"));
        var rejectionText = new TextBlock();
        rejectionText.Classes.Add("Meta");
        rejectionText.TextWrapping = TextWrapping.Wrap;
        rejectionText.Bind(TextBlock.TextProperty, new Binding("RejectionText"));
        rejectionBox.Child = rejectionText;
        body.Children.Add(rejectionBox);

        // Credit plan section
        var planSection = new StackPanel();
        Apply(planSection, StackPanel.SpacingProperty, StaticResource("GapDefault"));
        planSection.Bind(IsVisibleProperty, new Binding("HasPlanSection"));
        planSection.Children.Add(CreateSeparator());

        var planHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        var planTitles = new StackPanel();
        Grid.SetColumn(planTitles, 0);
        Apply(planTitles, StackPanel.SpacingProperty, StaticResource("GapTight"));
        var planTitle = new TextBlock();
        planTitle.Classes.Add("BodyStrong");
        Localize(planTitle, TextBlock.TextProperty, "CreditPlan");
        planTitles.Children.Add(planTitle);
        var planSummary = new TextBlock();
        planSummary.Classes.Add("Meta");
        planSummary.Bind(TextBlock.TextProperty, new Binding("PlanSummaryText"));
        planTitles.Children.Add(planSummary);
        planHeader.Children.Add(planTitles);

        var editPlanButton = new Button();
        Grid.SetColumn(editPlanButton, 1);
        editPlanButton.Classes.Add("Link");
        editPlanButton.Bind(IsVisibleProperty, new Binding("CanEditPlan"));
        editPlanButton.Bind(Button.CommandProperty, new Binding("BeginPlanCommand"));
        Localize(editPlanButton, ContentControl.ContentProperty, "CreditPlanEdit");
        planHeader.Children.Add(editPlanButton);
        planSection.Children.Add(planHeader);

        var noTranches = new TextBlock();
        noTranches.Classes.Add("Meta");
        noTranches.Bind(IsVisibleProperty, new Binding("!HasTranches"));
        Localize(noTranches, TextBlock.TextProperty, "CreditPlanNone");
        planSection.Children.Add(noTranches);

        var tranches = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<TrancheRow>((_, _) => BuildTrancheItem())
        };
        tranches.Bind(ItemsControl.ItemsSourceProperty, new Binding("Tranches"));
        planSection.Children.Add(tranches);

        var planEditor = new StackPanel();
        Apply(planEditor, StackPanel.SpacingProperty, StaticResource("GapTight"));
        planEditor.Bind(IsVisibleProperty, new Binding("IsEditingPlan"));

        var planRows = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<PlanRowInput>((_, _) => BuildPlanRowItem())
        };
        planRows.Bind(ItemsControl.ItemsSourceProperty, new Binding("PlanRows"));
        planEditor.Children.Add(planRows);

        var planButtons = new StackPanel { Orientation = Orientation.Horizontal };
        Apply(planButtons, StackPanel.SpacingProperty, StaticResource("GapDefault"));

        var addRowButton = CreateChipButton("AddPlanRowCommand", "CreditPlanAddRow");
        addRowButton.Bind(Button.BackgroundProperty, new DynamicResourceExtension("WhiteSmokeBrush"));
        planButtons.Children.Add(addRowButton);

        var savePlanButton = CreateChipButton("SavePlanCommand", "Save");
        savePlanButton.Classes.Add("Primary");
        planButtons.Children.Add(savePlanButton);

        var cancelPlanButton = CreateChipButton("CancelPlanCommand", "Cancel");
        cancelPlanButton.Background = Brushes.Transparent;
        planButtons.Children.Add(cancelPlanButton);

        planEditor.Children.Add(planButtons);
        planSection.Children.Add(planEditor);

        planSection.Children.Add(CreateErrorBox("PlanError"));
        body.Children.Add(planSection);

        // Document checklist
        body.Children.Add(CreateSeparator());

        var checklistTitle = new TextBlock();
        checklistTitle.Classes.Add("BodyStrong");
        Localize(checklistTitle, TextBlock.TextProperty, "CreditFileChecklist");
        body.Children.Add(checklistTitle);

        var documents = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<CreditDocumentRow>((_, _) => BuildDocumentItem())
        };
        documents.Bind(ItemsControl.ItemsSourceProperty, new Binding("Documents"));
        body.Children.Add(documents);

        var addDocument = new Grid { ColumnDefinitions = new ColumnDefinitions("*,8,Auto") };
        var addDocumentInput = new StackPanel();
        Grid.SetColumn(addDocumentInput, 0);
        Apply(addDocumentInput, StackPanel.SpacingProperty, StaticResource("GapTight"));
        var addDocumentLabel = new TextBlock();
        addDocumentLabel.Classes.Add("Meta");
        Localize(addDocumentLabel, TextBlock.TextProperty, "CreditDocToAdd");
        addDocumentInput.Children.Add(addDocumentLabel);
        var documentName = new TextBox();
        Localize(documentName, TextBox.WatermarkProperty, "CreditDocAddHint");
        documentName.Bind(TextBox.TextProperty, new Binding("NewDocumentName") { Mode = BindingMode.TwoWay });
        addDocumentInput.Children.Add(documentName);
        addDocument.Children.Add(addDocumentInput);

        var addDocumentButton = CreateChipButton("AddDocumentCommand", "Add");
        Grid.SetColumn(addDocumentButton, 2);
        addDocumentButton.Bind(Button.BackgroundProperty, new DynamicResourceExtension("WhiteSmokeBrush"));
        addDocument.Children.Add(addDocumentButton);
        body.Children.Add(addDocument);

        body.Children.Add(CreateErrorBox("Error"));

        shell.PageContent = page;
    }

    private static ToolbarAction CreateToolbarAction(string iconKey, string visiblePath, string commandPath, string textKey)
    {
        var action = new ToolbarAction();
        Apply(action, ToolbarAction.IconProperty, StaticResource(iconKey));
        action.Bind(IsVisibleProperty, new Binding(visiblePath));
        action.Bind(ToolbarAction.CommandProperty, new Binding(commandPath));
        Localize(action, ToolbarAction.TextProperty, textKey);
        return action;
    }

    private static Button CreateChipButton(string commandPath, string contentKey)
    {
        var button = new Button();
        Apply(button, Button.PaddingProperty, StaticResource("PaddingChip"));
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        Localize(button, ContentControl.ContentProperty, contentKey);
        return button;
    }

    private static Border CreateSeparator()
    {
        var separator = new Border { Height = 1, Opacity = 0.25 };
        Apply(separator, Border.MarginProperty, StaticResource("GapTightY"));
        separator.Bind(Border.BackgroundProperty, new DynamicResourceExtension("DefaultBorderBrush"));
        return separator;
    }

    private static Border CreateErrorBox(string errorPath)
    {
        var box = new Border();
        // The box is visible only while the bound string is non-empty, so clearing that view model
        // property hides it.
        box.Bind(IsVisibleProperty, new Binding(errorPath) { Converter = StringConverters.IsNotNullOrEmpty });
        Apply(box, Border.CornerRadiusProperty, StaticResource("CornerRadiusControl"));
        Apply(box, Border.PaddingProperty, StaticResource("PaddingControl"));
        box.Bind(Border.BackgroundProperty, new DynamicResourceExtension("LightRedBrush"));

        var text = new TextBlock();
        text.Classes.Add("Meta");
        text.TextWrapping = TextWrapping.Wrap;
        text.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("RedBrush"));
        text.Bind(TextBlock.TextProperty, new Binding(errorPath));
        box.Child = text;
        return box;
    }

    private static object? StaticResource(string key) =>
        Application.Current?.FindResource(key);

    /// <summary>
    /// The extension's result passes through Apply, so this works whether the extension returns a
    /// binding or a plain value.
    /// </summary>
    private static void Localize(AvaloniaObject target, AvaloniaProperty property, string key) =>
        Apply(target, property, new LanguageLocalizeExtension(key).ProvideValue(new ValueTarget(target, property)));

    /// <summary>
    /// A binding is attached and any other value is set. A null value, such as a resource lookup
    /// with no current application, leaves the property untouched.
    /// </summary>
    private static void Apply(AvaloniaObject target, AvaloniaProperty property, object? value)
    {
        if (value is IBinding binding)
            target.Bind(property, binding);
        else if (value is not null)
            target.SetValue(property, value);
    }

    private sealed class ValueTarget(object target, object property) : IServiceProvider, IProvideValueTarget
    {
        public object TargetObject => target;

        public object TargetProperty => property;

        /// <summary>
        /// The target answers with itself for any interface it implements, which covers the
        /// extension's request for IProvideValueTarget; other services yield null.
        /// </summary>
        public object? GetService(Type serviceType) =>
            serviceType.IsInstanceOfType(this) ? this : null;
    }
}
