using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

/// <summary>
/// Modal-Body für die Direkt-Erfassung eines Einzel-USt-Datensatzes.
/// </summary>
public partial class RecordVatEntryView : ReactiveUserControl<RecordVatEntryViewModel>
{
    public RecordVatEntryView()
    {
        // Loads the paired XAML markup; without it the dialog stays empty.
        InitializeComponent();
    }
}
