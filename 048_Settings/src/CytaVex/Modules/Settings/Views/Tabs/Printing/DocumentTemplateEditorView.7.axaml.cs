using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using CytaVex.Modules.Settings.ViewModels.Tabs.Printing;

namespace CytaVex.Modules.Settings.Views.Tabs.Printing;

public partial class DocumentTemplateEditorView : ReactiveUserControl<DocumentTemplateEditorViewModel>
{
}
