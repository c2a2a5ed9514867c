using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Documents.ViewModels;

namespace CytaVex.Modules.Documents.Views;

/// <summary>
/// The repatriate step, a tile of its own. The stranded files and the lost files are each
/// listed with an action on every row, because both lists are acted on per file, so no
/// detached button leaves you guessing which row it belongs to. A single button below the
/// lists repatriates every file that is on this machine.
/// </summary>
public partial class RepatriateFilesView : ReactiveUserControl<RepatriateFilesViewModel>
{
    /// <summary>
    /// Loads the markup. Row buttons reach commands through the parent ItemsControl, because each
    /// row's DataContext is its StrandedFileRow.
    /// </summary>
    public RepatriateFilesView() { InitializeComponent(); }
}
