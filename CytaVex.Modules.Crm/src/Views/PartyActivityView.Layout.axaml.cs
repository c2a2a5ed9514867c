/*
 * Builds this control's whole visual tree in code: theme styles, a header card with pipeline
 * stage, status and owner, a popup composer for logging a new activity, a day-grouped timeline, a
 * pagination footer and a save error banner. BuildLayout creates one NameScope, registers the
 * named toggles and popups in it, wires ElementName bindings through it, and completes it only
 * after every control is added. Almost every control binds by property-name strings that resolve
 * against the DataContext at run time. The small helpers at the end carry the repeated steps of
 * resource lookup, dynamic resource binding, localization and adding children.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
namespace CytaVex.Apps.Module.Crm.Views;

/// <summary>
/// Code-behind for the PartyActivityView.
/// </summary>
public partial class PartyActivityView : ReactiveUserControl<ViewModels.PartyActivityViewModel>
{
    /// <summary>
    /// Must run before anything reads Content, because it replaces Content with a new root grid.
    /// The services provider is passed through to every Localize call so localized text can be
    /// resolved while the tree is built.
    /// </summary>
    private void BuildLayout(IServiceProvider services)
    {
        // The ElementName bindings for the owner and composer popups pass this scope in
        // explicitly, so the toggles they point at have to be registered here under the same
        // names.
        var nameScope = new NameScope();
        NameScope.SetNameScope(this, nameScope);

        // Only ListBoxes that carry the TypeChips class match this style. It removes the list's
        // own background and padding so the chips sit flush inside the composer card.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("TypeChips"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0, 0, 0, 0)),
            },
        });
        // Each chip item gets a 4-unit right and bottom margin, which spaces chips apart both
        // along a row and between wrapped rows. MinHeight 0 lets an item be as short as its padded
        // content.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("TypeChips").Descendant().OfType<ListBoxItem>())
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new DynamicResourceExtension("PaddingControl")),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 4, 4)),
                new Setter(TemplatedControl.CornerRadiusProperty, new DynamicResourceExtension("CornerRadiusControl")),
                new Setter(Layoutable.MinHeightProperty, 0d),
            },
        });
        // Targets the ContentPresenter inside a selected chip's template through the :selected
        // pseudo-class, so the selected type is filled with the blue brush. Both setters use
        // dynamic resources, so the colours follow resource changes.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("TypeChips").Descendant().OfType<ListBoxItem>()
            .Class(":selected").Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, new DynamicResourceExtension("BlueBrush")),
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("DefaultForegroundBrush")),
            },
        });

        // Row 0 holds the header card, row 1 the composer toggle, row 2 the timeline, which takes
        // all leftover height, and row 3 the pagination footer.
        var root = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto") };
        // SetResource copies the resource value once. If GapGroupAll cannot be found from this
        // control at this moment, the margin stays at its default and no error is raised.
        SetResource(root, Layoutable.MarginProperty, "GapGroupAll");
        Content = root;

        // Header card: pipeline stage, status and owner.
        var headerCard = new Border();
        Grid.SetRow(headerCard, 0);
        // ApplyCardLook gives the header the shared card corner radius, background, border and
        // thickness, with its own padding and border-brush keys.
        ApplyCardLook(headerCard, "GapGroupXComfortableY", "CardBorderBrush");
        root.Children.Add(headerCard);

        var headerStack = new StackPanel();
        SetResource(headerStack, StackPanel.SpacingProperty, "GapDefault");
        headerCard.Child = headerStack;

        // Three columns: the label sized to its text, the stage list taking the free width, and
        // the status chip sized to its content at the right edge.
        var stageRow = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        headerStack.Children.Add(stageRow);

        var stageLabel = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(stageLabel, 0);
        Localize(stageLabel, TextBlock.TextProperty, "PipelineStage", services);
        stageLabel.Classes.Add("BodyStrong");
        BindResource(stageLabel, TextBlock.ForegroundProperty, "GrayBrush");
        stageRow.Children.Add(stageLabel);

        // The panel and item template come from CreateStageItemsPanel and CreateStageItemTemplate.
        // Stage items inherit this view's DataContext through the Stages binding.
        var stages = new ItemsControl
        {
            Margin = new Thickness(16, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center,
            ItemsPanel = CreateStageItemsPanel(),
            ItemTemplate = CreateStageItemTemplate(),
        };
        Grid.SetColumn(stages, 1);
        stages.Bind(ItemsControl.ItemsSourceProperty, new Binding("Stages"));
        stageRow.Children.Add(stages);

        // A separate grid holds both the chip and the loss popup. A Popup takes no layout space,
        // so the chip alone decides this column's width.
        var statusColumn = new Grid();
        Grid.SetColumn(statusColumn, 2);
        stageRow.Children.Add(statusColumn);

        var statusChip = new Border { Name = "StatusChip" };
        statusChip.Classes.Add("Chip");
        // Registering the chip under its Name makes it findable through this control's name scope.
        nameScope.Register("StatusChip", statusChip);
        BindResource(statusChip, Border.BackgroundProperty, "BlueBackgroundBrush");
        statusColumn.Children.Add(statusChip);

        var statusText = new TextBlock();
        statusText.Bind(TextBlock.TextProperty, new Binding("CurrentStatusLabel"));
        BindResource(statusText, TextBlock.ForegroundProperty, "BlueBrush");
        statusText.Classes.Add("Meta");
        statusChip.Child = statusText;

        // Light dismiss is off, so clicking outside does not close this popup. It stays open until
        // IsLossReasonOpen turns false. It opens 6 units below the chip, aligned to the chip's
        // right edge.
        var lossPopup = new Popup
        {
            Name = "LossPopup",
            Placement = PlacementMode.BottomEdgeAlignedRight,
            PlacementTarget = statusChip,
            IsLightDismissEnabled = false,
            VerticalOffset = 6,
        };
        nameScope.Register("LossPopup", lossPopup);
        // TwoWay lets the view model both open and close the popup and see any close the popup
        // makes itself.
        lossPopup.Bind(Popup.IsOpenProperty, new Binding("IsLossReasonOpen") { Mode = BindingMode.TwoWay });
        statusColumn.Children.Add(lossPopup);

        // The fixed width of 300 keeps the combo box, note box and buttons from resizing the popup
        // to fit their content.
        var lossCard = new Border { Width = 300 };
        ApplyCardLook(lossCard, "PaddingRoomy", "DefaultBorderBrush");
        lossPopup.Child = lossCard;

        var lossStack = new StackPanel();
        SetResource(lossStack, StackPanel.SpacingProperty, "GapDefault");
        lossCard.Child = lossStack;

        var lossTitle = new TextBlock();
        Localize(lossTitle, TextBlock.TextProperty, "WhyLost", services);
        lossTitle.Classes.Add("BodyStrong");
        lossStack.Children.Add(lossTitle);

        var lossReasons = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemTemplate = CreateLossReasonItemTemplate(),
        };
        lossReasons.Bind(ItemsControl.ItemsSourceProperty, new Binding("LossReasons"));
        // No Mode is given, so edits reach SelectedLossReason only through the property's default
        // binding mode. In Avalonia that default is two-way for SelectedItem.
        lossReasons.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedLossReason"));
        lossStack.Children.Add(lossReasons);

        // AddStack adds a tightly spaced stack to lossStack and returns it, so the label and the
        // text box below share one field group.
        var lossNoteField = AddStack(lossStack, "GapTight");
        AddMetaLabel(lossNoteField, "Notes", services);

        // A fixed height of 70 with AcceptsReturn gives a small multi-line note box that keeps its
        // size however much is typed.
        var lossNote = new TextBox
        {
            Height = 70,
            AcceptsReturn = true,
            VerticalAlignment = VerticalAlignment.Stretch,
        };
        lossNote.Bind(TextBox.TextProperty, new Binding("LossNote") { Mode = BindingMode.TwoWay });
        lossNoteField.Children.Add(lossNote);

        var lossButtons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        SetResource(lossButtons, StackPanel.SpacingProperty, "GapDefault");
        lossStack.Children.Add(lossButtons);

        // The cancel button is styled by individual resources, while the confirm button gets its
        // look only from the Primary style class.
        var cancelLoss = new Button();
        SetResource(cancelLoss, TemplatedControl.PaddingProperty, "PaddingControl");
        SetResource(cancelLoss, TemplatedControl.CornerRadiusProperty, "CornerRadiusControl");
        BindResource(cancelLoss, TemplatedControl.BackgroundProperty, "WhiteSmokeBrush");
        Localize(cancelLoss, ContentControl.ContentProperty, "Cancel", services);
        cancelLoss.Bind(Button.CommandProperty, new Binding("CancelLossCommand"));
        lossButtons.Children.Add(cancelLoss);

        var confirmLoss = new Button();
        confirmLoss.Classes.Add("Primary");
        Localize(confirmLoss, ContentControl.ContentProperty, "Confirm", services);
        confirmLoss.Bind(Button.CommandProperty, new Binding("ConfirmLossCommand"));
        lossButtons.Children.Add(confirmLoss);

        // The owner row is a second header line: an auto-sized label, then the owner picker in the
        // remaining width.
        var ownerRow = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        headerStack.Children.Add(ownerRow);

        var ownerLabel = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(ownerLabel, 0);
        Localize(ownerLabel, TextBlock.TextProperty, "AssignedTo", services);
        ownerLabel.Classes.Add("BodyStrong");
        BindResource(ownerLabel, TextBlock.ForegroundProperty, "GrayBrush");
        ownerRow.Children.Add(ownerLabel);

        // Left alignment keeps the owner toggle at its natural width instead of stretching across
        // the star column.
        var ownerColumn = new Grid { HorizontalAlignment = HorizontalAlignment.Left };
        Grid.SetColumn(ownerColumn, 1);
        SetResource(ownerColumn, Layoutable.MarginProperty, "GapGroupLeft");
        ownerRow.Children.Add(ownerColumn);

        var ownerToggle = new ToggleButton
        {
            Name = "OwnerToggle",
            Cursor = new Cursor(StandardCursorType.Hand),
        };
        nameScope.Register("OwnerToggle", ownerToggle);
        SetResource(ownerToggle, TemplatedControl.PaddingProperty, "PaddingControl");
        SetResource(ownerToggle, TemplatedControl.CornerRadiusProperty, "CornerRadiusControl");
        BindResource(ownerToggle, TemplatedControl.BackgroundProperty, "WhiteSmokeBrush");
        // This binding forms one link of a chain: view model to toggle here, and toggle to popup
        // below. Opening or closing from either side propagates to the others.
        ownerToggle.Bind(ToggleButton.IsCheckedProperty, new Binding("IsOwnerPickerOpen") { Mode = BindingMode.TwoWay });
        ownerColumn.Children.Add(ownerToggle);

        var ownerName = new TextBlock();
        ownerName.Bind(TextBlock.TextProperty, new Binding("OwnerName"));
        ownerName.Classes.Add("Meta");
        ownerToggle.Content = ownerName;

        var ownerPopup = new Popup
        {
            Placement = PlacementMode.BottomEdgeAlignedLeft,
            PlacementTarget = ownerToggle,
            IsLightDismissEnabled = true,
            VerticalOffset = 4,
        };
        // The popup's IsOpen follows the toggle's IsChecked through the registered name. It is
        // two-way, so a light-dismiss close unchecks the toggle, which in turn sets
        // IsOwnerPickerOpen to false. The scope is held through a WeakReference so the binding
        // does not keep it alive.
        ownerPopup.Bind(Popup.IsOpenProperty, new Binding("IsChecked") { ElementName = "OwnerToggle", Mode = BindingMode.TwoWay, NameScope = new WeakReference<INameScope>(nameScope) });
        ownerColumn.Children.Add(ownerPopup);

        // MaxHeight 280 with the scroll viewer inside lets a long user list scroll vertically
        // within a 240-wide card. Horizontal scrolling is disabled so entries are measured to the
        // card's width.
        var ownerCard = new Border { Width = 240, MaxHeight = 280 };
        ApplyCardLook(ownerCard, "PaddingTight", "DefaultBorderBrush");
        ownerPopup.Child = ownerCard;

        var ownerScroll = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled };
        ownerCard.Child = ownerScroll;

        var ownerList = new StackPanel();
        ownerScroll.Content = ownerList;

        var unassign = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Background = Brushes.Transparent,
        };
        SetResource(unassign, TemplatedControl.PaddingProperty, "PaddingSnug");
        SetResource(unassign, TemplatedControl.CornerRadiusProperty, "CornerRadiusControl");
        Localize(unassign, ContentControl.ContentProperty, "Unassigned", services);
        // The command is looked up on the DataContext of the nearest UserControl ancestor rather
        // than on this button's own DataContext. The binding therefore resolves from that ancestor
        // wherever the button's own context points.
        unassign.Bind(Button.CommandProperty, new Binding("DataContext.AssignOwnerCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
        });
        // The command receives null as its parameter. This entry is labelled Unassigned.
        unassign.CommandParameter = null;
        ownerList.Children.Add(unassign);

        // The users from AssignableUsers are listed below the unassign entry in the same scrolling
        // stack, each shown through CreateAssignableUserItemTemplate.
        var assignableUsers = new ItemsControl { ItemTemplate = CreateAssignableUserItemTemplate() };
        assignableUsers.Bind(ItemsControl.ItemsSourceProperty, new Binding("AssignableUsers"));
        ownerList.Children.Add(assignableUsers);

        // Composer: popup form for logging a new activity.
        var composerRow = new Grid { HorizontalAlignment = HorizontalAlignment.Right };
        Grid.SetRow(composerRow, 1);
        SetResource(composerRow, Layoutable.MarginProperty, "GapComfortableTop");
        root.Children.Add(composerRow);

        var composerToggle = new ToggleButton
        {
            Name = "ComposerToggle",
            Cursor = new Cursor(StandardCursorType.Hand),
        };
        nameScope.Register("ComposerToggle", composerToggle);
        SetResource(composerToggle, TemplatedControl.PaddingProperty, "GapGroupXDefaultY");
        SetResource(composerToggle, TemplatedControl.CornerRadiusProperty, "CornerRadiusControl");
        BindResource(composerToggle, TemplatedControl.BackgroundProperty, "BlueBackgroundBrush");
        BindResource(composerToggle, TemplatedControl.ForegroundProperty, "BlueBrush");
        // Uses the same chain as the owner picker. IsComposerOpen drives the toggle, and the
        // toggle drives the popup's IsOpen through the ElementName binding below.
        composerToggle.Bind(ToggleButton.IsCheckedProperty, new Binding("IsComposerOpen") { Mode = BindingMode.TwoWay });
        composerRow.Children.Add(composerToggle);

        var composerToggleContent = new StackPanel { Orientation = Orientation.Horizontal };
        SetResource(composerToggleContent, StackPanel.SpacingProperty, "GapDefault");
        composerToggle.Content = composerToggleContent;

        // The Viewbox scales the icon path uniformly to a height of 12, whatever the size of the
        // geometry in the AddIcon resource.
        var addIconBox = new Viewbox { Height = 12, VerticalAlignment = VerticalAlignment.Center };
        composerToggleContent.Children.Add(addIconBox);

        var addIcon = new Path { Stretch = Stretch.Uniform };
        // Path.Data is copied from the resource once. The fill stays a dynamic resource binding.
        SetResource(addIcon, Path.DataProperty, "AddIcon");
        BindResource(addIcon, Shape.FillProperty, "DefaultForegroundBrush");
        addIconBox.Child = addIcon;

        var composerToggleText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Localize(composerToggleText, TextBlock.TextProperty, "NewActivity", services);
        composerToggleText.Classes.Add("BodyStrong");
        composerToggleContent.Children.Add(composerToggleText);

        // Light dismiss is on here, unlike the loss popup. A click outside closes the composer,
        // and through the two-way bindings this sets IsComposerOpen to false.
        var composerPopup = new Popup
        {
            Placement = PlacementMode.BottomEdgeAlignedRight,
            PlacementTarget = composerToggle,
            IsLightDismissEnabled = true,
            VerticalOffset = 6,
        };
        composerPopup.Bind(Popup.IsOpenProperty, new Binding("IsChecked") { ElementName = "ComposerToggle", Mode = BindingMode.TwoWay, NameScope = new WeakReference<INameScope>(nameScope) });
        composerRow.Children.Add(composerPopup);

        // The card is 560 wide, which leaves room for the four detail fields below to sit side by
        // side.
        var composerCard = new Border { Width = 560 };
        ApplyCardLook(composerCard, "PaddingComponent", "DefaultBorderBrush");
        composerPopup.Child = composerCard;

        var composerStack = new StackPanel();
        SetResource(composerStack, StackPanel.SpacingProperty, "GapComfortable");
        composerCard.Child = composerStack;

        var typeChips = new ListBox
        {
            ItemsPanel = CreateTypeChipsItemsPanel(),
            ItemTemplate = CreateTypeChipItemTemplate(),
        };
        // This class is what the three TypeChips styles at the top of BuildLayout match. Without
        // it the chips fall back to plain list-item styling.
        typeChips.Classes.Add("TypeChips");
        typeChips.Bind(ItemsControl.ItemsSourceProperty, new Binding("InteractionTypes"));
        // Selecting a chip sets ComposerType. The same InteractionTypes source also feeds the
        // timeline filter.
        typeChips.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("ComposerType"));
        composerStack.Children.Add(typeChips);

        var subjectField = AddStack(composerStack, "GapTight");
        AddMetaLabel(subjectField, "InteractionSubject", services);
        var subject = new TextBox();
        // No Mode is given, so this relies on TextBox.Text's default binding mode, which is
        // two-way in Avalonia, for edits to reach ComposerSubject.
        subject.Bind(TextBox.TextProperty, new Binding("ComposerSubject"));
        subjectField.Children.Add(subject);

        var notesField = AddStack(composerStack, "GapTight");
        AddMetaLabel(notesField, "InteractionNotes", services);
        // The notes box grows with its text from 64 up to 140 units of height.
        var notes = new TextBox
        {
            AcceptsReturn = true,
            VerticalAlignment = VerticalAlignment.Stretch,
            MinHeight = 64,
            MaxHeight = 140,
        };
        notes.Bind(TextBox.TextProperty, new Binding("ComposerNotes"));
        notesField.Children.Add(notes);

        // Four equal star columns at 0, 2, 4 and 6 with fixed 12-unit gutters at 1, 3 and 5. For
        // example, at a width of 536 each field gets (536 − 3 × 12) / 4 = 125.
        var details = new Grid { ColumnDefinitions = new ColumnDefinitions("*,12,*,12,*,12,*") };
        composerStack.Children.Add(details);

        var directionField = AddStack(details, "GapTight");
        // The column index has to be set after AddStack because AddStack does not set it. Without
        // it every field would stack in column 0.
        Grid.SetColumn(directionField, 0);
        AddMetaLabel(directionField, "Direction", services);
        var direction = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemTemplate = CreateDirectionItemTemplate(),
        };
        direction.Bind(ItemsControl.ItemsSourceProperty, new Binding("Directions"));
        direction.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("ComposerDirection"));
        directionField.Children.Add(direction);

        var outcomeField = AddStack(details, "GapTight");
        Grid.SetColumn(outcomeField, 2);
        AddMetaLabel(outcomeField, "Outcome", services);
        var outcome = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemTemplate = CreateOutcomeItemTemplate(),
        };
        outcome.Bind(ItemsControl.ItemsSourceProperty, new Binding("Outcomes"));
        outcome.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("ComposerOutcome"));
        outcomeField.Children.Add(outcome);

        var occurredAtField = AddStack(details, "GapTight");
        Grid.SetColumn(occurredAtField, 4);
        AddMetaLabel(occurredAtField, "OccurredAt", services);
        var occurredAt = new MinimalDatePicker { HorizontalAlignment = HorizontalAlignment.Stretch };
        // This binding and the follow-up date binding state TwoWay explicitly.
        occurredAt.Bind(MinimalDatePicker.SelectedDateProperty, new Binding("ComposerOccurredAt") { Mode = BindingMode.TwoWay });
        occurredAtField.Children.Add(occurredAt);

        var durationField = AddStack(details, "GapTight");
        Grid.SetColumn(durationField, 6);
        AddMetaLabel(durationField, "DurationMinutes", services);
        // The spinner steps in 5-minute increments between 0 and 600. The "0" format string shows
        // whole numbers only.
        var duration = new NumericUpDown
        {
            Minimum = 0,
            Maximum = 600,
            Increment = 5,
            FormatString = "0",
            HorizontalAlignment = HorizontalAlignment.Stretch,
        };
        duration.Bind(NumericUpDown.ValueProperty, new Binding("ComposerDurationMinutes"));
        durationField.Children.Add(duration);

        // Holds the follow-up checkbox and the fields it reveals, in that order.
        var followUpSection = AddStack(composerStack, "GapDefault");

        var hasFollowUp = new CheckBox();
        hasFollowUp.Bind(ToggleButton.IsCheckedProperty, new Binding("ComposerHasFollowUp"));
        Localize(hasFollowUp, ContentControl.ContentProperty, "ScheduleFollowUp", services);
        followUpSection.Children.Add(hasFollowUp);

        var followUpFields = AddStack(followUpSection, "GapDefault");
        // The follow-up fields show only while ComposerHasFollowUp is true. Hiding them does not
        // clear the values already bound into them.
        followUpFields.Bind(Visual.IsVisibleProperty, new Binding("ComposerHasFollowUp"));

        // The date column is auto-sized around the 150-wide picker, a 12-unit gutter follows, and
        // the note takes the remaining width.
        var dueRow = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,12,*") };
        followUpFields.Children.Add(dueRow);

        var dateField = AddStack(dueRow, "GapTight");
        Grid.SetColumn(dateField, 0);
        AddMetaLabel(dateField, "Date", services);
        var followUpDate = new MinimalDatePicker { Width = 150 };
        followUpDate.Bind(MinimalDatePicker.SelectedDateProperty, new Binding("ComposerFollowUpDate") { Mode = BindingMode.TwoWay });
        dateField.Children.Add(followUpDate);

        var followUpNoteField = AddStack(dueRow, "GapTight");
        Grid.SetColumn(followUpNoteField, 2);
        AddMetaLabel(followUpNoteField, "FollowUpNote", services);
        var followUpNote = new TextBox();
        followUpNote.Bind(TextBox.TextProperty, new Binding("ComposerFollowUpNote"));
        followUpNoteField.Children.Add(followUpNote);

        var assigneeRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,12,*") };
        followUpFields.Children.Add(assigneeRow);

        var assigneeField = AddStack(assigneeRow, "GapTight");
        Grid.SetColumn(assigneeField, 0);
        AddMetaLabel(assigneeField, "AssignedTo", services);
        // This picker uses the same AssignableUsers source as the owner popup and shows each
        // user's FullName.
        var assignee = new EntityPicker
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            DisplayMemberPath = "FullName",
        };
        // The watermark is the same localized key as the owner popup's unassign entry.
        Localize(assignee, EntityPicker.WatermarkProperty, "Unassigned", services);
        assignee.Bind(EntityPicker.ItemsSourceProperty, new Binding("AssignableUsers"));
        assignee.Bind(EntityPicker.SelectedItemProperty, new Binding("ComposerFollowUpAssignee") { Mode = BindingMode.TwoWay });
        assigneeField.Children.Add(assignee);

        var priorityField = AddStack(assigneeRow, "GapTight");
        Grid.SetColumn(priorityField, 2);
        AddMetaLabel(priorityField, "Priority", services);
        var priority = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemTemplate = CreatePriorityItemTemplate(),
        };
        priority.Bind(ItemsControl.ItemsSourceProperty, new Binding("Priorities"));
        priority.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("ComposerFollowUpPriority"));
        priorityField.Children.Add(priority);

        // This section sits inside the follow-up fields, so it shows only when both
        // ComposerHasFollowUp and ShowsPropertyFields are true.
        var propertyFields = AddStack(followUpFields, "GapTight");
        SetResource(propertyFields, Layoutable.MarginProperty, "GapTightTop");
        propertyFields.Bind(Visual.IsVisibleProperty, new Binding("ShowsPropertyFields"));

        AddMetaLabel(propertyFields, "PropertyShown", services);
        // Items from ViewableProperties are shown by their Label. The choice writes back to
        // ComposerProperty two-way.
        var shownProperty = new EntityPicker
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            DisplayMemberPath = "Label",
        };
        Localize(shownProperty, EntityPicker.WatermarkProperty, "NoPropertyChosen", services);
        shownProperty.Bind(EntityPicker.ItemsSourceProperty, new Binding("ViewableProperties"));
        shownProperty.Bind(EntityPicker.SelectedItemProperty, new Binding("ComposerProperty") { Mode = BindingMode.TwoWay });
        propertyFields.Children.Add(shownProperty);

        // AddMetaLabel returns the label it adds, so a top margin can be set on it afterwards.
        var feedbackLabel = AddMetaLabel(propertyFields, "ViewingFeedbackLabel", services);
        SetResource(feedbackLabel, Layoutable.MarginProperty, "GapTightTop");
        var feedback = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemTemplate = CreateFeedbackItemTemplate(),
        };
        feedback.Bind(ItemsControl.ItemsSourceProperty, new Binding("Feedbacks"));
        feedback.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("ComposerFeedback"));
        propertyFields.Children.Add(feedback);

        // The Repeat label is auto-sized and the recurrence combo box fills the rest of the row.
        var recurrenceRow = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        SetResource(recurrenceRow, Layoutable.MarginProperty, "GapTightTop");
        followUpFields.Children.Add(recurrenceRow);

        var recurrenceLabel = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(recurrenceLabel, 0);
        SetResource(recurrenceLabel, Layoutable.MarginProperty, "GapDefaultRight");
        Localize(recurrenceLabel, TextBlock.TextProperty, "Repeat", services);
        recurrenceLabel.Classes.Add("Meta");
        recurrenceRow.Children.Add(recurrenceLabel);

        var recurrence = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemTemplate = CreateRecurrenceItemTemplate(),
        };
        Grid.SetColumn(recurrence, 1);
        recurrence.Bind(ItemsControl.ItemsSourceProperty, new Binding("Recurrences"));
        recurrence.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("ComposerFollowUpRecurrence"));
        recurrenceRow.Children.Add(recurrence);

        var composerButtons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        SetResource(composerButtons, StackPanel.SpacingProperty, "GapDefault");
        composerStack.Children.Add(composerButtons);

        // Cancel, reset and log all bind to separate view-model commands. Layout order puts the
        // log button last, at the right edge.
        var closeComposer = new Button();
        Localize(closeComposer, ContentControl.ContentProperty, "Cancel", services);
        closeComposer.Bind(Button.CommandProperty, new Binding("CloseComposerCommand"));
        SetResource(closeComposer, TemplatedControl.PaddingProperty, "GapGroupXDefaultY");
        SetResource(closeComposer, TemplatedControl.CornerRadiusProperty, "CornerRadiusControl");
        BindResource(closeComposer, TemplatedControl.BackgroundProperty, "WhiteSmokeBrush");
        composerButtons.Children.Add(closeComposer);

        var resetComposer = new Button();
        Localize(resetComposer, ContentControl.ContentProperty, "Reset", services);
        resetComposer.Bind(Button.CommandProperty, new Binding("ResetComposerCommand"));
        SetResource(resetComposer, TemplatedControl.PaddingProperty, "GapGroupXDefaultY");
        SetResource(resetComposer, TemplatedControl.CornerRadiusProperty, "CornerRadiusControl");
        BindResource(resetComposer, TemplatedControl.BackgroundProperty, "WhiteSmokeBrush");
        composerButtons.Children.Add(resetComposer);

        var logInteraction = new Button { FontWeight = FontWeight.SemiBold };
        Localize(logInteraction, ContentControl.ContentProperty, "LogInteraction", services);
        logInteraction.Bind(Button.CommandProperty, new Binding("LogInteractionCommand"));
        // The leading "!" negates IsSaving, so the button is disabled while a save is in progress.
        logInteraction.Bind(InputElement.IsEnabledProperty, new Binding("!IsSaving"));
        SetResource(logInteraction, TemplatedControl.PaddingProperty, "GapGroupXDefaultY");
        SetResource(logInteraction, TemplatedControl.CornerRadiusProperty, "CornerRadiusControl");
        BindResource(logInteraction, TemplatedControl.BackgroundProperty, "BlueBackgroundBrush");
        BindResource(logInteraction, TemplatedControl.ForegroundProperty, "BlueBrush");
        composerButtons.Children.Add(logInteraction);

        // Timeline of past activity, grouped by day.
        var timeline = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        Grid.SetRow(timeline, 2);
        SetResource(timeline, Layoutable.MarginProperty, "GapGroupTop");
        root.Children.Add(timeline);

        var timelineHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        Grid.SetRow(timelineHeader, 0);
        SetResource(timelineHeader, Layoutable.MarginProperty, "GapDefaultBottom");
        timeline.Children.Add(timelineHeader);

        var timelineTitle = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(timelineTitle, 0);
        Localize(timelineTitle, TextBlock.TextProperty, "ActivityTimeline", services);
        timelineTitle.Classes.Add("SectionTitle");
        timelineHeader.Children.Add(timelineTitle);

        var typeFilter = new ComboBox
        {
            MinWidth = 150,
            ItemTemplate = CreateFilterTypeItemTemplate(),
        };
        // Column 2 of an Auto,*,Auto grid pins the filter to the right, with the star column as a
        // spacer.
        Grid.SetColumn(typeFilter, 2);
        // The localized placeholder shows while SelectedFilterType has no item selected.
        Localize(typeFilter, ComboBox.PlaceholderTextProperty, "AllTypes", services);
        typeFilter.Bind(ItemsControl.ItemsSourceProperty, new Binding("InteractionTypes"));
        typeFilter.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedFilterType"));
        timelineHeader.Children.Add(typeFilter);

        // The empty text and the scroll viewer share row 1 and bind to opposite values of
        // HasInteractions, so exactly one of them is visible.
        var emptyText = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Opacity = 0.55,
        };
        Grid.SetRow(emptyText, 1);
        emptyText.Bind(Visual.IsVisibleProperty, new Binding("!HasInteractions"));
        Localize(emptyText, TextBlock.TextProperty, "NoActivityYet", services);
        emptyText.Classes.Add("Body");
        timeline.Children.Add(emptyText);

        var timelineScroll = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled };
        Grid.SetRow(timelineScroll, 1);
        timelineScroll.Bind(Visual.IsVisibleProperty, new Binding("HasInteractions"));
        timeline.Children.Add(timelineScroll);

        // Each item in Days is rendered by CreateDayGroupItemTemplate, which gives the timeline
        // its grouping by day.
        var days = new ItemsControl { ItemTemplate = CreateDayGroupItemTemplate() };
        days.Bind(ItemsControl.ItemsSourceProperty, new Binding("Days"));
        timelineScroll.Content = days;

        var pagination = new PaginationFooter();
        Grid.SetRow(pagination, 3);
        SetResource(pagination, Layoutable.MarginProperty, "GapDefaultTop");
        // The footer hides together with the list when HasInteractions is false.
        pagination.Bind(Visual.IsVisibleProperty, new Binding("HasInteractions"));
        root.Children.Add(pagination);

        // Spans of 99 are larger than the grid's row and column counts and are limited to what
        // exists, so the banner covers all four rows. It is added last, so it draws above the
        // earlier children.
        var saveErrorBanner = new SaveErrorBanner();
        Grid.SetRowSpan(saveErrorBanner, 99);
        Grid.SetColumnSpan(saveErrorBanner, 99);
        root.Children.Add(saveErrorBanner);

        // Marks the scope complete after every Register call, so lookups waiting on it can finish.
        // All registrations must come before this line.
        nameScope.Complete();
    }

    /// <summary>
    /// Corner radius, padding and border thickness are copied once. Background and border brush are
    /// dynamic resource bindings, so only the colours follow later resource changes.
    /// </summary>
    private void ApplyCardLook(Border card, string paddingKey, string borderBrushKey)
    {
        SetResource(card, Border.CornerRadiusProperty, "CornerRadiusSurface");
        SetResource(card, Border.PaddingProperty, paddingKey);
        BindResource(card, Border.BackgroundProperty, "AppCardBrush");
        BindResource(card, Border.BorderBrushProperty, borderBrushKey);
        SetResource(card, Border.BorderThicknessProperty, "BorderThin");
    }

    /// <summary>
    /// This is an instance method because SetResource looks up resources from this control. The
    /// stack is added to parent before it is returned.
    /// </summary>
    private StackPanel AddStack(Panel parent, string spacingKey)
    {
        var stack = new StackPanel();
        SetResource(stack, StackPanel.SpacingProperty, spacingKey);
        parent.Children.Add(stack);
        return stack;
    }

    /// <summary>
    /// Static because Localize needs only the service provider. The label carries the Meta style
    /// class.
    /// </summary>
    private static TextBlock AddMetaLabel(Panel parent, string key, IServiceProvider services)
    {
        var label = new TextBlock();
        Localize(label, TextBlock.TextProperty, key, services);
        label.Classes.Add("Meta");
        parent.Children.Add(label);
        return label;
    }

    /// <summary>
    /// TryFindResource searches from this control at the time of the call. A missing key leaves the
    /// property untouched and raises no error, and a found value is copied once rather than
    /// tracked.
    /// </summary>
    private void SetResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        if (this.TryFindResource(key, out var value))
            target.SetValue(property, value);
    }

    /// <summary>
    /// Unlike SetResource, this keeps a live DynamicResource binding, so the property updates
    /// whenever the resource for key changes.
    /// </summary>
    private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string key) =>
        target.Bind(property, new DynamicResourceExtension(key));

    /// <summary>
    /// LanguageLocalizeExtension is asked for its value with the given services. If the result is
    /// an IBinding it is bound, so the text can update; any other result, including null, is set as
    /// a plain value.
    /// </summary>
    private static void Localize(AvaloniaObject target, AvaloniaProperty property, string key, IServiceProvider services)
    {
        object? value = new LanguageLocalizeExtension(key).ProvideValue(services);
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }
}
