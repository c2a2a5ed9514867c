/*
 * Builds in code the Avalonia controls that render each block kind in the document template
 * editor: text, image, spacer, page break and signature captions. Each builder makes a small
 * control tree and binds it to the block's data context through CreateBinding, whose type resolver
 * lets path strings name UserControl and the editor view model. Text-bearing blocks put a markup
 * display and a TextBox in one Panel and switch between them on the owner's IsSelected. Localized
 * labels come from LanguageLocalizeExtension and are applied by SetLocalized. The signature
 * builder delegates to the caption panel and cell builders.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.CompiledPlugins.Attributes;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Modules.Settings.ViewModels.Tabs.Printing;

namespace CytaVex.Modules.Settings.Views.Tabs.Printing;

[DataBind<DocumentTemplateEditorViewModel>,
 LanguageRebind(ValueName = nameof(Presentation.LanguageValue))]
public partial class DocumentTemplateEditorView : ReactiveUserControl<DocumentTemplateEditorViewModel>
{
    /// <summary>
    /// Climbs to the enclosing UserControl and casts its DataContext to the editor view model, so
    /// markup inside a block reads the view model's TagNames instead of a property of the block.
    /// </summary>
    private const string TagNamesPath =
        "$parent[UserControl].((printing:DocumentTemplateEditorViewModel)DataContext).TagNames";

    private static Binding CreateBinding(string path, BindingMode mode = BindingMode.Default) =>
        new Binding(path) { Mode = mode, TypeResolver = ResolveBindingType };

    /// <summary>
    /// Only these two names resolve; any other type name in a binding path yields null and the cast
    /// in that path cannot be resolved.
    /// </summary>
    private static Type? ResolveBindingType(string? xmlNamespace, string name) => name switch
    {
        nameof(UserControl) => typeof(UserControl),
        nameof(DocumentTemplateEditorViewModel) => typeof(DocumentTemplateEditorViewModel),
        _ => null
    };

    private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, object? value)
    {
        // ProvideValue may return a binding, which has to be attached with Bind; storing it
        // through SetValue would assign the binding object itself rather than its value.
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }

    private static Control BuildTextBlockTemplate()
    {
        var panel = new Panel();

        var display = new TextBlock();
        panel.Children.Add(display);
        // The "!" negates the path, so this display shows while the owning block is unselected and
        // the TextBox below shows while it is selected, keeping exactly one of them visible.
        display.Bind(Visual.IsVisibleProperty, CreateBinding("!Owner.IsSelected"));
        display.TextWrapping = TextWrapping.Wrap;
        display.Bind(InlineMarkup.TextProperty, CreateBinding("Text"));
        display.Bind(InlineMarkup.NamesProperty, CreateBinding(TagNamesPath));

        var editor = new TextBox();
        panel.Children.Add(editor);
        editor.Classes.Add("BlockEdit");
        editor.Bind(Visual.IsVisibleProperty, CreateBinding("Owner.IsSelected"));
        editor.Bind(TextBox.TextProperty, CreateBinding("Text", BindingMode.TwoWay));

        return panel;
    }

    private static Control BuildImageBlockTemplate(IServiceProvider serviceProvider)
    {
        var stack = new StackPanel();
        // Bound through a resource observable, so the spacing follows the "GapTight" resource
        // instead of a fixed number.
        stack.Bind(StackPanel.SpacingProperty, stack.GetResourceObservable("GapTight"));
        stack.Bind(Layoutable.HorizontalAlignmentProperty, CreateBinding("BoxAlignment"));

        var placeholder = new Border();
        stack.Children.Add(placeholder);
        placeholder.Classes.Add("BlockImagePlaceholder");
        // The placeholder takes the block's MaxHeight as its height, reserving that much vertical
        // space in the editor.
        placeholder.Bind(Layoutable.HeightProperty, CreateBinding("MaxHeight"));

        var caption = new TextBlock();
        placeholder.Child = caption;
        caption.Classes.Add("Meta");
        caption.VerticalAlignment = VerticalAlignment.Center;
        caption.HorizontalAlignment = HorizontalAlignment.Center;
        caption.Bind(TextBlock.TextProperty, CreateBinding("Name"));

        var nameBox = new TextBox();
        stack.Children.Add(nameBox);
        // Unlike the text builders, this path reads IsSelected on the image block's own context
        // rather than through Owner.
        nameBox.Bind(Visual.IsVisibleProperty, CreateBinding("IsSelected"));
        nameBox.Classes.Add("BlockEdit");
        SetLocalized(nameBox, TextBox.WatermarkProperty,
            new LanguageLocalizeExtension("BlockImageName").ProvideValue(serviceProvider));
        nameBox.Bind(TextBox.TextProperty, CreateBinding("Name", BindingMode.TwoWay));

        return stack;
    }

    private static Control BuildSpacerBlockTemplate()
    {
        var spacer = new Border();
        spacer.Classes.Add("BlockSpacer");
        spacer.Bind(Layoutable.HeightProperty, CreateBinding("Height"));
        return spacer;
    }

    private static Control BuildPageBreakBlockTemplate(IServiceProvider serviceProvider)
    {
        var pageBreak = new Border();
        pageBreak.Classes.Add("BlockPageBreak");

        var label = new TextBlock();
        pageBreak.Child = label;
        label.Classes.Add("Meta");
        label.HorizontalAlignment = HorizontalAlignment.Center;
        SetLocalized(label, TextBlock.TextProperty,
            new LanguageLocalizeExtension("BlockPageBreak").ProvideValue(serviceProvider));

        return pageBreak;
    }

    private static Control BuildSignatureBlockTemplate()
    {
        var captions = new ItemsControl();
        captions.Bind(ItemsControl.ItemsSourceProperty, CreateBinding("Captions"));
        captions.ItemsPanel = new FuncTemplate<Panel?>(BuildCaptionsPanel);
        // The item argument is ignored; the cell's bindings resolve against each CellVm set as its
        // data context.
        captions.ItemTemplate = new FuncDataTemplate<CellVm>((_, _) => BuildCaptionCell());
        return captions;
    }

    private static Panel BuildCaptionsPanel()
    {
        var grid = new UniformGrid();
        // Columns stay unset, so UniformGrid derives them from the item count: three captions give
        // one row of three equal-width cells.
        grid.SetValue(UniformGrid.RowsProperty, 1, BindingPriority.Template);
        return grid;
    }

    private static Control BuildCaptionCell()
    {
        var cell = new Border();
        cell.Classes.Add("BlockSignature");

        var panel = new Panel();
        cell.Child = panel;

        var display = new TextBlock();
        panel.Children.Add(display);
        display.Classes.Add("DocumentMuted");
        display.Bind(Visual.IsVisibleProperty, CreateBinding("!Owner.IsSelected"));
        display.TextWrapping = TextWrapping.Wrap;
        display.Bind(InlineMarkup.TextProperty, CreateBinding("Text"));
        // The same TagNamesPath still reaches the view's UserControl from inside the ItemsControl,
        // since it searches ancestors by type.
        display.Bind(InlineMarkup.NamesProperty, CreateBinding(TagNamesPath));

        var editor = new TextBox();
        panel.Children.Add(editor);
        editor.Classes.Add("BlockEdit");
        editor.Classes.Add("DocumentMuted");
        editor.Bind(Visual.IsVisibleProperty, CreateBinding("Owner.IsSelected"));
        editor.Bind(TextBox.TextProperty, CreateBinding("Text", BindingMode.TwoWay));

        return cell;
    }
}
