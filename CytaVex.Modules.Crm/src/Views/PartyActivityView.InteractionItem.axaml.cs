/*
 * Builds in code the visual tree for one interaction entry of the party activity timeline. A left
 * rail holds an icon badge and a connector line, and a card shows the subject, time, row actions,
 * notes, chips and a follow-up box. Item data reaches the controls through bindings on the entry's
 * data context. Commands instead bind to the DataContext of the nearest UserControl ancestor in
 * the logical tree. Layout values are resolved as static resources through the given service
 * provider, and theme brushes as dynamic resources so they follow resource changes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;

namespace CytaVex.Apps.Module.Crm.Views;

public partial class PartyActivityView
{
    private partial class TimelineTemplates
    {
        /// <summary>
        /// The service provider is what the static resource and localization extensions use to
        /// resolve keys, so it must be the one supplied when the template is built.
        /// </summary>
        public static object BuildInteractionItem(IServiceProvider sp)
        {
            // Resolves the key once, at build time; the result is passed through Apply rather than
            // set directly.
            object? Resource(string key) => new StaticResourceExtension(key).ProvideValue(sp);

            // The localized result is also passed through Apply, so it works whether the extension
            // yields a plain value or a binding.
            object? Localized(string key) => new LanguageLocalizeExtension(key).ProvideValue(sp);

            // Lets one helper take either kind of result: a binding is attached with Bind so the
            // property keeps updating, and anything else is set once with SetValue.
            void Apply(AvaloniaObject target, AvaloniaProperty property, object? value)
            {
                if (value is IBinding binding)
                    target.Bind(property, binding);
                else
                    target.SetValue(property, value);
            }

            // The converter is looked up as a static resource; a null resource leaves no
            // converter, and a resource that is not an IValueConverter throws an
            // InvalidCastException at the cast.
            IBinding Converted(string path, string converterKey) =>
                new Binding(path) { Converter = (IValueConverter?)Resource(converterKey) };

            // DynamicResourceExtension is used as a binding, so the brush is re-read whenever the
            // resource changes, for example on a theme switch.
            IBinding Dynamic(string key) => new DynamicResourceExtension(key);

            // Each template item has the entry as its DataContext, so commands are reached by
            // walking the logical tree up to the first UserControl. For example,
            // "EditInteractionCommand" becomes the path "DataContext.EditInteractionCommand" on
            // that control.
            IBinding ViewModelCommand(string commandName) =>
                new Binding("DataContext." + commandName)
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(UserControl),
                        Tree = TreeType.Logical
                    }
                };

            ToolbarAction ToolbarButton(string iconKey, string commandName, string textKey)
            {
                var action = new ToolbarAction();
                Apply(action, ToolbarAction.IconProperty, Resource(iconKey));
                action.Bind(ToolbarAction.CommandProperty, ViewModelCommand(commandName));
                // An empty Binding passes the entry itself as the command parameter, which tells
                // the view-model command which interaction the button belongs to.
                action.Bind(ToolbarAction.CommandParameterProperty, new Binding());
                Apply(action, ToolbarAction.TextProperty, Localized(textKey));
                return action;
            }

            TextBlock MicroText(string textPath)
            {
                var text = new TextBlock { Classes = { "Micro" } };
                text.Bind(TextBlock.TextProperty, new Binding(textPath));
                return text;
            }

            // Visibility comes from a boolean path on the entry, and the background from whatever
            // binding the caller supplies.
            Border Chip(string visibilityPath, IBinding background, TextBlock label)
            {
                var chip = new Border { Classes = { "Chip" } };
                chip.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
                chip.Bind(Border.BackgroundProperty, background);
                chip.Child = label;
                return chip;
            }

            TextBlock MetaItem(string visibilityPath, string textPath)
            {
                var text = MicroText(textPath);
                text.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
                text.VerticalAlignment = VerticalAlignment.Center;
                return text;
            }

            // The Auto column sizes to the fixed-width rail, and the star column gives the card
            // all remaining width.
            var root = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
            Apply(root, Layoutable.MarginProperty, Resource("GapTightBottom"));

            // Left rail: activity icon and the connector to the next entry
            var rail = new Grid { Width = 34, RowDefinitions = new RowDefinitions("Auto,*") };
            Grid.SetColumn(rail, 0);
            root.Children.Add(rail);

            var iconBadge = new Border { Width = 26, Height = 26, VerticalAlignment = VerticalAlignment.Top };
            Grid.SetRow(iconBadge, 0);
            Apply(iconBadge, Border.CornerRadiusProperty, Resource("CornerRadiusControl"));
            // AccentBgKey holds a resource key that KeyToBrush turns into a brush; the outcome
            // chip below uses the same key for its background.
            iconBadge.Bind(Border.BackgroundProperty, Converted("AccentBgKey", "KeyToBrush"));
            rail.Children.Add(iconBadge);

            var icon = new Path { Stretch = Stretch.Uniform };
            icon.Bind(Path.DataProperty, Converted("IconKey", "KeyToGeometry"));
            icon.Bind(Shape.FillProperty, Dynamic("DefaultForegroundBrush"));
            // The uniformly stretched path inside a 13 by 13 Viewbox scales any icon geometry to
            // fit, centred in the 26 by 26 badge.
            iconBadge.Child = new Viewbox { Width = 13, Height = 13, Child = icon };

            var connector = new Border { Width = 2, HorizontalAlignment = HorizontalAlignment.Center, Opacity = 0.35 };
            Grid.SetRow(connector, 1);
            Apply(connector, Layoutable.MarginProperty, Resource("GapTightTop"));
            // The "!" prefix negates the bound value, so the connector is hidden on the last entry
            // of a day and the line does not run past it.
            connector.Bind(Visual.IsVisibleProperty, new Binding("!IsLastOfDay"));
            connector.Bind(Border.BackgroundProperty, Dynamic("CardBorderBrush"));
            rail.Children.Add(connector);

            // Card with the activity details
            var card = new Border { Margin = new Thickness(8, 0, 0, 12) };
            Grid.SetColumn(card, 1);
            Apply(card, Border.CornerRadiusProperty, Resource("CornerRadiusSurface"));
            Apply(card, Decorator.PaddingProperty, Resource("PaddingRoomy"));
            card.Bind(Border.BackgroundProperty, Dynamic("AppCardBrush"));
            card.Bind(Border.BorderBrushProperty, Dynamic("CardBorderBrush"));
            Apply(card, Border.BorderThicknessProperty, Resource("BorderThin"));
            root.Children.Add(card);

            // The context menu on the card binds the same command and parameter as the trash
            // button in the header.
            var deleteMenuItem = new MenuItem();
            Apply(deleteMenuItem, MenuItem.HeaderProperty, Localized("Delete"));
            deleteMenuItem.Bind(MenuItem.CommandProperty, ViewModelCommand("DeleteInteractionCommand"));
            deleteMenuItem.Bind(MenuItem.CommandParameterProperty, new Binding());
            var contextMenu = new ContextMenu();
            contextMenu.Items.Add(deleteMenuItem);
            card.ContextMenu = contextMenu;

            var body = new StackPanel();
            Apply(body, StackPanel.SpacingProperty, Resource("GapTight"));
            card.Child = body;

            // Header: subject, time and row actions
            var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };
            body.Children.Add(header);

            // The star column lets the subject wrap onto more lines while the time and the actions
            // keep their natural width.
            var subject = new TextBlock { TextWrapping = TextWrapping.Wrap, Classes = { "BodyStrong" } };
            Grid.SetColumn(subject, 0);
            subject.Bind(TextBlock.TextProperty, new Binding("Subject"));
            header.Children.Add(subject);

            var when = new TextBlock { VerticalAlignment = VerticalAlignment.Top, Classes = { "Meta" } };
            Grid.SetColumn(when, 1);
            when.Bind(TextBlock.TextProperty, new Binding("WhenText"));
            // The row shows the short relative text, and hovering reveals the exact timestamp as a
            // tooltip.
            when.Bind(ToolTip.TipProperty, new Binding("ExactWhenText"));
            Apply(when, Layoutable.MarginProperty, Resource("GapDefaultLeft"));
            header.Children.Add(when);

            var rowActions = new RowActions { VerticalAlignment = VerticalAlignment.Top };
            Grid.SetColumn(rowActions, 2);
            // Edit and delete buttons appear only while CanEdit is true.
            rowActions.Bind(Visual.IsVisibleProperty, new Binding("CanEdit"));
            Apply(rowActions, Layoutable.MarginProperty, Resource("GapTightLeft"));
            var rowActionPanel = new StackPanel();
            rowActionPanel.Children.Add(ToolbarButton("EditIcon", "EditInteractionCommand", "Edit"));
            rowActionPanel.Children.Add(ToolbarButton("TrashBinIcon", "DeleteInteractionCommand", "Delete"));
            rowActions.Actions = rowActionPanel;
            header.Children.Add(rowActions);

            // Notes
            var notes = new TextBlock { TextWrapping = TextWrapping.Wrap, Classes = { "Body" }, Opacity = 0.85 };
            notes.Bind(TextBlock.TextProperty, new Binding("Notes"));
            // HasNotes hides the paragraph completely, so an entry without notes leaves no empty
            // gap in the StackPanel spacing.
            notes.Bind(Visual.IsVisibleProperty, new Binding("HasNotes"));
            body.Children.Add(notes);

            // Chips and meta information
            var chips = new StackPanel { Orientation = Orientation.Horizontal };
            Apply(chips, StackPanel.SpacingProperty, Resource("GapDefault"));
            body.Children.Add(chips);

            // The property chip uses a fixed theme brush. The feedback and outcome chips below
            // take both foreground and background from keys on the entry, converted through
            // KeyToBrush.
            chips.Children.Add(Chip("HasProperty", Dynamic("WhiteSmokeBrush"), MicroText("PropertyName")));

            var feedbackLabel = MicroText("FeedbackLabel");
            feedbackLabel.Bind(TextBlock.ForegroundProperty, Converted("FeedbackFgKey", "KeyToBrush"));
            chips.Children.Add(Chip("HasFeedback", Converted("FeedbackBgKey", "KeyToBrush"), feedbackLabel));

            var outcomeLabel = MicroText("OutcomeText");
            outcomeLabel.Bind(TextBlock.ForegroundProperty, Converted("AccentFgKey", "KeyToBrush"));
            chips.Children.Add(Chip("HasOutcome", Converted("AccentBgKey", "KeyToBrush"), outcomeLabel));

            // Each meta item hides itself through its own flag, so the horizontal row shrinks to
            // the items that apply.
            chips.Children.Add(MetaItem("HasDuration", "DurationText"));
            chips.Children.Add(MetaItem("HasPerformer", "PerformedByName"));

            var edited = MetaItem("IsEdited", "EditedText");
            // The edited marker is set in italic to set it apart from the other meta text.
            edited.FontStyle = FontStyle.Italic;
            chips.Children.Add(edited);

            // Follow-up box
            var followUp = new Border();
            // The whole box shows whenever HasFollowUp is true. A completed follow-up keeps its
            // date and note visible, and only the mark-done button inside is hidden.
            followUp.Bind(Visual.IsVisibleProperty, new Binding("HasFollowUp"));
            Apply(followUp, Border.CornerRadiusProperty, Resource("CornerRadiusSurface"));
            Apply(followUp, Decorator.PaddingProperty, Resource("PaddingSnug"));
            Apply(followUp, Layoutable.MarginProperty, Resource("GapTightTop"));
            followUp.Bind(Border.BackgroundProperty, Dynamic("LightYellowBrush"));
            body.Children.Add(followUp);

            // The columns are the label, then the details taking the free width, then the actions.
            var followUpGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
            followUp.Child = followUpGrid;

            var followUpLabel = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Classes = { "Micro" } };
            Grid.SetColumn(followUpLabel, 0);
            Apply(followUpLabel, TextBlock.TextProperty, Localized("FollowUp"));
            followUpGrid.Children.Add(followUpLabel);

            var followUpDetails = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(followUpDetails, 1);
            Apply(followUpDetails, Layoutable.MarginProperty, Resource("GapDefaultX"));
            followUpGrid.Children.Add(followUpDetails);

            var followUpDate = new TextBlock { Classes = { "Meta" } };
            // The date is formatted by the DateTimeToStringConverter resource rather than shown as
            // its raw value.
            followUpDate.Bind(TextBlock.TextProperty, Converted("FollowUpDate", "DateTimeToStringConverter"));
            followUpDetails.Children.Add(followUpDate);

            var followUpNote = new TextBlock { TextWrapping = TextWrapping.Wrap, Classes = { "Meta" } };
            followUpNote.Bind(TextBlock.TextProperty, new Binding("FollowUpNote"));
            followUpDetails.Children.Add(followUpNote);

            var followUpActions = new RowActions { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(followUpActions, 2);
            var markDone = ToolbarButton("UserTickedIcon", "CompleteFollowUpCommand", "MarkDone");
            // Hiding the button once IsFollowUpCompleted is true stops the complete command from
            // being offered twice for the same entry.
            markDone.Bind(Visual.IsVisibleProperty, new Binding("!IsFollowUpCompleted"));
            var followUpActionPanel = new StackPanel();
            followUpActionPanel.Children.Add(markDone);
            followUpActions.Actions = followUpActionPanel;
            followUpGrid.Children.Add(followUpActions);

            // Only the root is handed back; every other control is reachable only as one of its
            // descendants.
            return root;
        }
    }
}
