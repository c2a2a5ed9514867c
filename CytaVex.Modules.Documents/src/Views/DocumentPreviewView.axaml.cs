using Avalonia.ReactiveUI;
using CytaVex.Modules.Documents.ViewModels;

namespace CytaVex.Modules.Documents.Views;

/// <summary>
/// Dokumenten-Vorschau-Pane mit Seiten-Navigation und Versionsliste. Ist keine
/// Vorschau verfügbar, erscheint ein Hinweis + „Extern öffnen".
/// </summary>
public partial class DocumentPreviewView : ReactiveUserControl<DocumentPreviewViewModel>
{
    public DocumentPreviewView()
    {
        // Loads the AXAML layout; controls and bindings exist only after this call.
        InitializeComponent();
    }
}
