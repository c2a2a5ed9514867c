/*
 * Builds, in code, the visual tree for one chat message, and every binding reads from the
 * DataContext of the tree that BuildMessage returns. A single tree holds both a right-aligned user
 * bubble and a left-aligned assistant reply, shown or hidden by IsUser and IsAssistant. Each
 * optional part, such as attachments, shared fields, sources, links, refusals, notes and an action
 * card, has its own visibility flag. Icon and Note are small factories that BuildMessage uses for
 * glyphs and localized notes, and SetLocalizedText fills in the note text.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Ai.ViewModels;
using ReactiveUI;
using Path = Avalonia.Controls.Shapes.Path;

namespace CytaVex.Modules.Ai.Views;

public partial class ChatThreadView : ReactiveUserControl<ChatThreadViewModel>
{
    /// <summary>
    /// Returns a fresh tree on each call, so each item it is used for gets its own controls bound
    /// to its own message object.
    /// </summary>
    private Control BuildMessage()
    {
        var message = new StackPanel { Margin = StaticResource<Thickness>("GapTightY") };

        // User message bubble
        var userBubble = new Border
        {
            CornerRadius = StaticResource<CornerRadius>("CornerRadiusControl"),
            Padding = StaticResource<Thickness>("PaddingControl"),
            MaxWidth = 520,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        // The user bubble and the assistant grid are both always added; only these IsUser and
        // IsAssistant bindings decide which one appears.
        userBubble[!Visual.IsVisibleProperty] = new Binding("IsUser");
        // Assigning a DynamicResourceExtension through the indexer keeps the brush tied to the
        // resource key, so a theme change recolours the bubble without rebuilding it.
        userBubble[!Border.BackgroundProperty] = new DynamicResourceExtension("GrayBackgroundBrush");
        message.Children.Add(userBubble);

        var userContent = new StackPanel { Spacing = StaticResource<double>("GapTight") };
        userBubble.Child = userContent;

        var userText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        userText.Classes.Add("Body");
        userText[!TextBlock.TextProperty] = new Binding("Text");
        // Hides the text line when Text is null or empty, for example a message that carries only
        // an attachment, so the bubble does not reserve an empty row.
        userText[!Visual.IsVisibleProperty] = new Binding("Text") { Converter = StringConverters.IsNotNullOrEmpty };
        userContent.Children.Add(userText);

        var attachment = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = StaticResource<double>("GapTight")
        };
        attachment[!Visual.IsVisibleProperty] = new Binding("HasAttachment");
        attachment.Children.Add(Icon(11, "DocumentFileIcon", "GrayForegroundBrush", VerticalAlignment.Center));
        var attachmentName = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        attachmentName.Classes.Add("Micro");
        attachmentName[!TextBlock.TextProperty] = new Binding("AttachmentName");
        attachment.Children.Add(attachmentName);
        userContent.Children.Add(attachment);

        // Zero padding lets the ghost button sit flush with the text above it.
        var sharedToggle = new Button
        {
            Padding = new Thickness(0, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left
        };
        sharedToggle.Classes.Add("Ghost");
        // The button appears only when SharedLabel has text. Pressing it runs ToggleSharedCommand,
        // while the list below follows AreSharedFieldsVisible, which is a separate property.
        sharedToggle[!Visual.IsVisibleProperty] = new Binding("SharedLabel") { Converter = StringConverters.IsNotNullOrEmpty };
        sharedToggle[!Button.CommandProperty] = new Binding("ToggleSharedCommand");
        var sharedToggleContent = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = StaticResource<double>("GapTight")
        };
        sharedToggleContent.Children.Add(Icon(9, "SmallArrowDownIcon", "GrayForegroundBrush", VerticalAlignment.Center));
        var sharedLabel = new TextBlock();
        sharedLabel.Classes.Add("Meta");
        sharedLabel[!TextBlock.TextProperty] = new Binding("SharedLabel");
        sharedToggleContent.Children.Add(sharedLabel);
        sharedToggle.Content = sharedToggleContent;
        userContent.Children.Add(sharedToggle);

        // Every string in Shared gets its own row, built by BuildMetaText.
        var sharedFields = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<string>((_, _) => BuildMetaText())
        };
        sharedFields[!ItemsControl.ItemsSourceProperty] = new Binding("Shared");
        sharedFields[!Visual.IsVisibleProperty] = new Binding("AreSharedFieldsVisible");
        userContent.Children.Add(sharedFields);

        // Assistant reply
        var assistant = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("26,10,*"),
            HorizontalAlignment = HorizontalAlignment.Left
        };
        assistant[!Visual.IsVisibleProperty] = new Binding("IsAssistant");
        message.Children.Add(assistant);

        var avatar = new Border
        {
            Width = 26,
            Height = 26,
            CornerRadius = StaticResource<CornerRadius>("CornerRadiusControl"),
            VerticalAlignment = VerticalAlignment.Top,
            Margin = StaticResource<Thickness>("GapTightTop")
        };
        Grid.SetColumn(avatar, 0);
        avatar[!Border.BackgroundProperty] = new DynamicResourceExtension("BlueBackgroundBrush");
        var avatarGlyph = new TextBlock
        {
            Text = "✦",
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        avatarGlyph.Classes.Add("Micro");
        avatarGlyph[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("BlueBrush");
        avatar.Child = avatarGlyph;
        assistant.Children.Add(avatar);

        var reply = new StackPanel
        {
            Spacing = StaticResource<double>("GapTight"),
            Margin = StaticResource<Thickness>("GapTightTop")
        };
        Grid.SetColumn(reply, 2);
        assistant.Children.Add(reply);

        // Unlike the user text, this block has no empty-text converter, so an empty reply still
        // keeps its row.
        var replyText = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = 680,
            HorizontalAlignment = HorizontalAlignment.Left,
            LineHeight = 20
        };
        replyText.Classes.Add("Body");
        replyText[!TextBlock.TextProperty] = new Binding("Text");
        reply.Children.Add(replyText);

        // Has no visibility binding: an empty or null Tables collection simply renders no items.
        var tables = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<ChatTable>((_, _) => BuildTableAnswer())
        };
        tables[!ItemsControl.ItemsSourceProperty] = new Binding("Tables");
        reply.Children.Add(tables);

        var sources = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            CornerRadius = StaticResource<CornerRadius>("CornerRadiusControl"),
            Padding = StaticResource<Thickness>("PaddingChip")
        };
        sources[!Visual.IsVisibleProperty] = new Binding("HasSources");
        sources[!Border.BackgroundProperty] = new DynamicResourceExtension("GrayBackgroundBrush");
        var sourcesContent = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = StaticResource<double>("GapTight")
        };
        sourcesContent.Children.Add(Icon(11, "BookIcon", "GrayForegroundBrush", VerticalAlignment.Center));
        var sourcesText = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        };
        sourcesText.Classes.Add("Micro");
        sourcesText[!TextBlock.TextProperty] = new Binding("Sources");
        sourcesContent.Children.Add(sourcesText);
        sources.Child = sourcesContent;
        reply.Children.Add(sources);

        // The panel layout comes from BuildSuggestionsPanel, and each ChatLink is rendered by
        // BuildSuggestionButton.
        var links = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(BuildSuggestionsPanel),
            ItemTemplate = new FuncDataTemplate<ChatLink>((_, _) => BuildSuggestionButton())
        };
        links[!ItemsControl.ItemsSourceProperty] = new Binding("Links");
        links[!Visual.IsVisibleProperty] = new Binding("HasLinks");
        reply.Children.Add(links);

        var refusals = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = StaticResource<double>("GapTight")
        };
        refusals[!Visual.IsVisibleProperty] = new Binding("Refusals") { Converter = StringConverters.IsNotNullOrEmpty };
        // Top alignment plus the same top gap as the reply column keeps the lock glyph level with
        // the first line of the wrapping refusal text.
        var lockIcon = Icon(11, "LockClosedIcon", "GoldBrush", VerticalAlignment.Top);
        lockIcon.Margin = StaticResource<Thickness>("GapTightTop");
        refusals.Children.Add(lockIcon);
        var refusalsText = new TextBlock { MaxWidth = 660, TextWrapping = TextWrapping.Wrap };
        refusalsText.Classes.Add("Note");
        refusalsText.Classes.Add("IsCaution");
        refusalsText[!TextBlock.TextProperty] = new Binding("Refusals");
        refusals.Children.Add(refusalsText);
        reply.Children.Add(refusals);

        var notes = new StackPanel { Spacing = StaticResource<double>("GapTight") };
        // HasNote gates the whole group, and each note below also checks its own flag, so a note
        // shows only when both are true.
        notes[!Visual.IsVisibleProperty] = new Binding("HasNote");
        notes.Children.Add(Note("WithoutTools", "AiAssistantWithoutTools", false));
        notes.Children.Add(Note("Truncated", "AiAssistantTruncated", false));
        // Only this note is styled as a caution; the other two use the plain Note style.
        notes.Children.Add(Note("NeedsProfessionalAdvice", "AiAssistantProfessionalAdvice", true));
        reply.Children.Add(notes);

        var action = new ContentControl
        {
            Margin = StaticResource<Thickness>("GapTightTop"),
            ContentTemplate = new FuncDataTemplate<ChatActionCard>((_, _) => new ChatActionCardView())
        };
        // The card shows only under a bubble that proposes an action: with no content the template
        // would still be built, over the bubble itself.
        action[!ContentControl.ContentProperty] = new Binding("Action");
        action[!Visual.IsVisibleProperty] = new Binding("HasAction");
        reply.Children.Add(action);

        return message;
    }

    /// <summary>
    /// Wraps a geometry resource in a square Viewbox of size by size. With size 11, the path is
    /// scaled uniformly to fit 11×11 whatever its native bounds.
    /// </summary>
    private Viewbox Icon(double size, string geometryKey, string fillKey, VerticalAlignment alignment)
    {
        var path = new Path
        {
            Data = StaticResource<Geometry>(geometryKey),
            Stretch = Stretch.Uniform
        };
        // A dynamic fill, so the icon colour follows theme switches like the surrounding brushes.
        path[!Shape.FillProperty] = new DynamicResourceExtension(fillKey);
        return new Viewbox
        {
            Width = size,
            Height = size,
            VerticalAlignment = alignment,
            Child = path
        };
    }

    /// <summary>
    /// Makes one note line: visibilityPath names the boolean property that shows it, textKey is the
    /// localization key, and isCaution adds the caution class.
    /// </summary>
    private static TextBlock Note(string visibilityPath, string textKey, bool isCaution)
    {
        var note = new TextBlock();
        note.Classes.Add("Note");
        if (isCaution)
            note.Classes.Add("IsCaution");
        note[!Visual.IsVisibleProperty] = new Binding(visibilityPath);
        SetLocalizedText(note, textKey);
        return note;
    }

    private static void SetLocalizedText(TextBlock textBlock, string key)
    {
        // ProvideValue is called with a null service provider, and the result's type decides how
        // the text is applied.
        var value = new LanguageLocalizeExtension(key).ProvideValue(null!);
        // A binding result is attached so the text can update later. Any other result is set once
        // as a string, and a null result leaves Text null.
        if (value is IBinding binding)
            textBlock[!TextBlock.TextProperty] = binding;
        else
            textBlock.Text = value?.ToString();
    }

}
