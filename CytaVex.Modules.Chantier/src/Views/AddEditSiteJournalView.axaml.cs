/*
 * Avalonia view typed to AddEditSiteJournalViewModel through ReactiveUserControl, loading its
 * markup when constructed.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views;

public partial class AddEditSiteJournalView : ReactiveUserControl<AddEditSiteJournalViewModel>
{
    /// <summary>
    /// InitializeComponent loads the paired .axaml markup that defines this control's content.
    /// </summary>
    public AddEditSiteJournalView() => InitializeComponent();
}
