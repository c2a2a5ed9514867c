using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;

namespace CytaVex.Modules.Settings.Views.Tabs.Printing;

public partial class DocumentTemplateEditorView : ReactiveUserControl<ViewModels.Tabs.Printing.DocumentTemplateEditorViewModel>
{
    /// <summary>
    /// Visueller Block-Editor: je Markdown-Block eine bearbeitbare Zeile. Der
    /// fokussierte Block wechselt von der gerenderten Vorschau in die rohe
    /// Textbox.
    /// </summary>
    public DocumentTemplateEditorView()
    {
        // Builds the block templates and row list from the XAML; without this call the view stays
        // empty.
        AvaloniaXamlLoader.Load(this);
    }
}
