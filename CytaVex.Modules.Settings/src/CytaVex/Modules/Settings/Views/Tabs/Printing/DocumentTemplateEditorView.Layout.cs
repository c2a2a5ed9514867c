/*
 * Builds the template editor's control tree in code rather than from markup. One data template is
 * registered per block view-model type, so content presenters inside the block cards pick their
 * editor by the item's runtime type. The header and the two-column body are then assembled. Every
 * binding is a property-name string resolved against the view's DataContext. ApplicationResources
 * gives the markup extensions used by the builders a parent stack holding the Application, so
 * resource lookups can resolve outside XAML loading.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Settings.ViewModels.Tabs.Printing;

namespace CytaVex.Modules.Settings.Views.Tabs.Printing;

/// <summary>
/// The editor's frame: a header with the document name and its actions, the block list (each
/// block a card from <see cref="BuildDocumentBlock"/>, its content chosen by block type), and the
/// tag groups beside it.
/// </summary>
public partial class DocumentTemplateEditorView : ReactiveUserControl<DocumentTemplateEditorViewModel>
{
    private ItemsControl BlockList;

    private void InitializeComponent()
    {
        DataTemplates.Add(new FuncDataTemplate<HeadingBlockVm>((_, _) => BuildInlineText(true)));
        DataTemplates.Add(new FuncDataTemplate<ParagraphBlockVm>((_, _) => BuildInlineText(false)));
        DataTemplates.Add(new FuncDataTemplate<FieldsBlockVm>((_, _) => new ItemsControl
        {
            [!ItemsControl.ItemsSourceProperty] = new Binding("Rows"),
            ItemTemplate = new FuncDataTemplate<FieldRowVm>((_, _) => BuildLabelValueRow())
        }));
        DataTemplates.Add(new FuncDataTemplate<TableBlockVm>((_, _) => BuildTableBlockEditor()));
        DataTemplates.Add(new FuncDataTemplate<ImageBlockVm>((_, _) => BuildImageBlockTemplate(ApplicationResources.Instance)));
        DataTemplates.Add(new FuncDataTemplate<SpacerBlockVm>((_, _) => BuildSpacerBlockTemplate()));
        DataTemplates.Add(new FuncDataTemplate<PageBreakBlockVm>((_, _) => BuildPageBreakBlockTemplate(ApplicationResources.Instance)));
        DataTemplates.Add(new FuncDataTemplate<SignatureBlockVm>((_, _) => BuildSignatureBlockTemplate()));
        DataTemplates.Add(new FuncDataTemplate<RawBlockVm>((_, _) => new TextBox
        {
            AcceptsReturn = true,
            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            [!TextBox.TextProperty] = new Binding("Liquid") { Mode = BindingMode.TwoWay }
        }));

        var title = new TextBlock { Classes = { "Title" }, VerticalAlignment = VerticalAlignment.Center };
        title.Bind(TextBlock.TextProperty, new Binding("Name"));
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        foreach (var (key, command) in new[] { ("Undo", "UndoCommand"), ("Redo", "RedoCommand"), ("Save", "SaveCommand"), ("Close", "CloseCommand") })
        {
            var button = new Button();
            button.Bind(Button.CommandProperty, new Binding(command));
            button.Bind(ContentControl.ContentProperty, (IBinding)new LanguageLocalizeExtension(key).ProvideValue(null));
            actions.Children.Add(button);
        }
        Grid.SetColumn(actions, 1);
        var problems = new TextBlock { Classes = { "Meta" }, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        problems.Bind(TextBlock.TextProperty, new Binding("Problems"));
        Grid.SetRow(problems, 1);
        Grid.SetColumnSpan(problems, 2);
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            Margin = new Thickness(16, 16, 16, 8),
            Children = { title, actions, problems }
        };

        BlockList = new ItemsControl { ItemTemplate = new FuncDataTemplate<BlockVm>((_, _) => BuildDocumentBlock(ApplicationResources.Instance)) };
        BlockList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Blocks"));
        var blocks = new ScrollViewer { Content = BlockList, Margin = new Thickness(16, 0, 8, 16) };

        var tags = new ItemsControl { ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildTagGroup()) };
        tags.Bind(ItemsControl.ItemsSourceProperty, new Binding("TagGroups"));
        var tagPanel = new ScrollViewer { Content = tags, Margin = new Thickness(8, 0, 16, 16) };
        Grid.SetColumn(tagPanel, 1);

        var body = new Grid { ColumnDefinitions = new ColumnDefinitions("*,280"), Children = { blocks, tagPanel } };
        Grid.SetRow(body, 1);
        Content = new Grid { RowDefinitions = new RowDefinitions("Auto,*"), Children = { header, body } };
    }

    /// <summary>A body cell of a table: its text, editable while the table is selected.</summary>
    private static Control BuildRowCell() => BuildTextBlockTemplate();

    /// <summary>A heading or paragraph: the rendered text, and its text box while selected.</summary>
    private static Control BuildInlineText(bool heading)
    {
        var display = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        if (heading) display.Classes.Add("DocumentHeading");
        // The display and the editor sit in one Panel, and each is visible on the opposite value
        // of IsSelected, so only one shows at a time.
        display.Bind(Visual.IsVisibleProperty, new Binding("!IsSelected"));
        display.Bind(InlineMarkup.TextProperty, new Binding("Text"));
        // The block's own DataContext is the block view model, so the tag names are taken from the
        // enclosing UserControl's DataContext.
        display.Bind(InlineMarkup.NamesProperty, new Binding("DataContext.TagNames")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        // Headings stay single-line, while paragraphs accept newlines.
        var editor = new TextBox { AcceptsReturn = !heading, TextWrapping = Avalonia.Media.TextWrapping.Wrap, Classes = { "BlockEdit" } };
        editor.Bind(Visual.IsVisibleProperty, new Binding("IsSelected"));
        editor.Bind(TextBox.TextProperty, new Binding("Text") { Mode = BindingMode.TwoWay });
        return new Panel { Children = { display, editor } };
    }

    /// <summary>
    /// What the block builders' markup extensions look resources up in: the application's
    /// dictionaries, as a XAML parent stack would offer them.
    /// </summary>
    private sealed class ApplicationResources : IServiceProvider, IAvaloniaXamlIlParentStackProvider
    {
        public static readonly ApplicationResources Instance = new();

        public IEnumerable<object> Parents => Application.Current is { } application ? [application] : [];

        /// <summary>
        /// Only the parent-stack service is answered; every other service type gets null.
        /// </summary>
        public object? GetService(Type serviceType) =>
            serviceType == typeof(IAvaloniaXamlIlParentStackProvider) ? this : null;
    }
}
