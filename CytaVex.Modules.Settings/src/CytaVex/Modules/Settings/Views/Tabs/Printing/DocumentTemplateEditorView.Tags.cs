/*
 * Builds, in code, the controls for one collapsible group of document tags. The group's header,
 * chevrons, tag list and table-offer button bind to the group item as their data context. The
 * insert commands and the tag buttons' enabled flag instead go through BindToView to the editor's
 * own view model. Spacing and icon resources are looked up from this control, so they must be
 * resolvable when the builders run.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Settings.ViewModels.Tabs.Printing;
using CytaVex.Print.Documents;

namespace CytaVex.Modules.Settings.Views.Tabs.Printing;

[ViewModelHost(typeof(DocumentTemplateEditorViewModel))]
public partial class DocumentTemplateEditorView : ReactiveUserControl<DocumentTemplateEditorViewModel>
{

    /// <summary>
    /// Walks up to the nearest UserControl and reads the path from its DataContext, so controls
    /// inside item templates reach the editor view model rather than their own item;
    /// "InsertTagCommand" becomes DataContext.InsertTagCommand on that ancestor.
    /// </summary>
    private static Binding BindToView(string path) =>
        new Binding($"DataContext.{path}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        };

    private Control BuildMetaText()
    {
        var text = new TextBlock { Classes = { "Meta" }, TextWrapping = TextWrapping.Wrap };
        // A path-less Binding binds to the whole data context, so the item itself is shown as
        // text.
        text.Bind(TextBlock.TextProperty, new Binding());
        return text;
    }

    private Control BuildTagGroup()
    {
        var group = new StackPanel
        {
            Spacing = (double)this.FindResource("GapTight")!,
            Margin = (Thickness)this.FindResource("GapTightBottom")!
        };

        var header = new Button { Classes = { "TagGroupHeader" }, HorizontalAlignment = HorizontalAlignment.Stretch };
        header.Bind(Button.CommandProperty, new Binding("ToggleCommand"));

        var headerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = (double)this.FindResource("GapTight")!
        };

        var name = new TextBlock { TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(name, 0);
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        headerGrid.Children.Add(name);
        // Both chevrons sit in column 1, and only one is visible at a time.
        headerGrid.Children.Add(BuildChevron("PointBottomIcon", "!IsExpanded"));
        headerGrid.Children.Add(BuildChevron("PointTopIcon", "IsExpanded"));
        header.Content = headerGrid;
        group.Children.Add(header);

        var tags = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(BuildTagsItemsPanel),
            ItemTemplate = new FuncDataTemplate<DocumentTag>((_, _) => BuildTagButton())
        };
        tags.Bind(Visual.IsVisibleProperty, new Binding("IsExpanded"));
        tags.Bind(ItemsControl.ItemsSourceProperty, new Binding("Tags"));
        group.Children.Add(tags);

        var insertTable = new Button { Classes = { "Ghost" }, HorizontalAlignment = HorizontalAlignment.Stretch };
        insertTable.Bind(Visual.IsVisibleProperty, new Binding("ShowsTableOffer"));
        insertTable.Bind(Button.CommandProperty, BindToView("InsertTableForCommand"));
        // The group itself is the parameter, so the view-level command knows which group to insert
        // a table for.
        insertTable.Bind(Button.CommandParameterProperty, new Binding());
        var insertTableLabel = new LanguageLocalizeExtension("TagInsertTable").ProvideValue(null!);
        // The localize extension may yield a binding or a plain value; a binding keeps the label
        // updated, while a plain value is set once.
        if (insertTableLabel is IBinding labelBinding)
            insertTable.Bind(ContentControl.ContentProperty, labelBinding);
        else
            insertTable.Content = insertTableLabel;
        group.Children.Add(insertTable);

        return group;
    }

    private Control BuildChevron(string iconKey, string visibilityPath)
    {
        var chevron = new Viewbox { Width = 10d, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(chevron, 1);

        var icon = new Avalonia.Controls.Shapes.Path
        {
            Stretch = Stretch.Uniform,
            Data = (Geometry)this.FindResource(iconKey)!
        };
        // A leading '!' in the path inverts the boolean, which gives the two chevrons opposite
        // states.
        icon.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
        chevron.Child = icon;

        return chevron;
    }

    private static Panel BuildTagsItemsPanel() => new WrapPanel();

    private Control BuildTagButton()
    {
        var button = new Button
        {
            Classes = { "TokenPick" },
            Margin = (Thickness)this.FindResource("GapTightAll")!
        };
        // Enabled state comes from the editor rather than the tag, so all tag buttons switch
        // together.
        button.Bind(InputElement.IsEnabledProperty, BindToView("CanInsertTag"));
        button.Bind(Button.CommandProperty, BindToView("InsertTagCommand"));
        // The tag item is passed as the command parameter to identify which tag to insert.
        button.Bind(Button.CommandParameterProperty, new Binding());

        var label = new TextBlock();
        label.Bind(TextBlock.TextProperty, new Binding("Name"));
        button.Content = label;

        return button;
    }

    /// <summary>
    /// Each call returns a new panel, so no panel instance is shared between items controls.
    /// </summary>
    private static Panel BuildWrapItemsPanel() => new WrapPanel();
}
