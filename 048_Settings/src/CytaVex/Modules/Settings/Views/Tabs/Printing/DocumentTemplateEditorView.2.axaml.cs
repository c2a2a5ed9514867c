using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;

namespace CytaVex.Modules.Settings.Views.Tabs.Printing;

public partial class DocumentTemplateEditorView : ReactiveUserControl<ViewModels.Tabs.Printing.DocumentTemplateEditorViewModel>
{
}
