/*
 * Builds a text element for the tasks page that shows whatever item it is placed beside by that
 * item's Name.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views;

public partial class ConstructionTasksPage : ReactiveUserControl<ConstructionTasksViewModel>
{
    private static TextBlock BuildNameTextBlock()
    {
        var textBlock = new TextBlock();
        // Without an explicit source, the Name path resolves against the TextBlock's inherited
        // DataContext each time that context changes.
        textBlock.Bind(TextBlock.TextProperty, new Binding("Name"));
        return textBlock;
    }
}
