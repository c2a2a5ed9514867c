/*
 * Avalonia user control whose ViewModel is typed as SiteJournalViewModel through ReactiveUI.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views;

public partial class SiteJournalPage : ReactiveUserControl<SiteJournalViewModel>
{
    public SiteJournalPage()
    {
        // Loads the paired AXAML markup, so its controls exist only after this call.
        InitializeComponent();
    }
}
