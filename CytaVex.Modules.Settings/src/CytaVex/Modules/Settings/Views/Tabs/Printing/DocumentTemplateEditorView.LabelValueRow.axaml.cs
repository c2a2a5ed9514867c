/*
 * Builds a two-column label/value row in code rather than XAML, for an item that exposes Label,
 * Value and Owner.IsSelected. Each column shows wrapped text while the owner is unselected and an
 * editable TextBox while it is selected. The read-only text goes through InlineMarkup, using tag
 * names from the nearest enclosing UserControl's DataContext instead of the row's own item.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Modules.Settings.ViewModels.Tabs.Printing;
using ReactiveUI;

namespace CytaVex.Modules.Settings.Views.Tabs.Printing;

public partial class DocumentTemplateEditorView : ReactiveUserControl<DocumentTemplateEditorViewModel>
{
    private static Control BuildLabelValueRow()
    {
        // Star weights split the width 45:55, so a 400 px row gives the label 180 px and the value
        // 220 px.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(45, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(55, GridUnitType.Star))
            }
        };
        // Using a resource observable means the bottom margin updates when the "GapTightBottom"
        // resource changes.
        grid.Bind(Layoutable.MarginProperty, grid.GetResourceObservable("GapTightBottom"));

        // The text and the edit box share one Panel cell. Their opposite IsSelected bindings keep
        // exactly one of them visible.
        var labelPanel = new Panel();
        Grid.SetColumn(labelPanel, 0);
        grid.Children.Add(labelPanel);

        var labelText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        labelText.Classes.Add("DocumentMuted");
        // The "!" negates the path, so the read-only label shows only when the owner is not
        // selected.
        labelText.Bind(Visual.IsVisibleProperty, new Binding("!Owner.IsSelected"));
        labelText.Bind(InlineMarkup.TextProperty, new Binding("Label"));
        labelText.Bind(InlineMarkup.NamesProperty, CreateTagNamesBinding());
        labelPanel.Children.Add(labelText);

        var labelEdit = new TextBox();
        labelEdit.Classes.Add("BlockEdit");
        labelEdit.Classes.Add("DocumentMuted");
        labelEdit.Bind(Visual.IsVisibleProperty, new Binding("Owner.IsSelected"));
        // TwoWay writes typed text back to Label, which the display TextBlock then renders.
        labelEdit.Bind(TextBox.TextProperty, new Binding("Label") { Mode = BindingMode.TwoWay });
        labelPanel.Children.Add(labelEdit);

        var valuePanel = new Panel();
        Grid.SetColumn(valuePanel, 1);
        grid.Children.Add(valuePanel);

        var valueText = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            TextWrapping = TextWrapping.Wrap
        };
        valueText.Classes.Add("DocumentStrong");
        valueText.Bind(Visual.IsVisibleProperty, new Binding("!Owner.IsSelected"));
        valueText.Bind(InlineMarkup.TextProperty, new Binding("Value"));
        valueText.Bind(InlineMarkup.NamesProperty, CreateTagNamesBinding());
        valuePanel.Children.Add(valueText);

        var valueEdit = new TextBox { TextAlignment = TextAlignment.Right };
        valueEdit.Classes.Add("BlockEdit");
        valueEdit.Classes.Add("DocumentStrong");
        valueEdit.Bind(Visual.IsVisibleProperty, new Binding("Owner.IsSelected"));
        valueEdit.Bind(TextBox.TextProperty, new Binding("Value") { Mode = BindingMode.TwoWay });
        valuePanel.Children.Add(valueEdit);

        return grid;
    }

    /// <summary>
    /// FindAncestor walks up to the nearest UserControl, so TagNames comes from that control's view
    /// model and not from the row item.
    /// </summary>
    private static Binding CreateTagNamesBinding() => new Binding("DataContext.TagNames")
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
        {
            AncestorType = typeof(UserControl)
        }
    };
}
