/*
 * Code-behind for a ReactiveUserControl view typed to DocumentImageLibraryViewModel; it only loads
 * its markup.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.Printing;

namespace CytaVex.Modules.Settings.Views.Tabs.Printing;

public partial class DocumentImageLibraryView : ReactiveUserControl<DocumentImageLibraryViewModel>
{
    public DocumentImageLibraryView()
    {
        // Loads the paired AXAML markup; without this call the control renders empty.
        InitializeComponent();
    }
}
