/*
 * Reactive Avalonia user control whose view model is typed as LegalChainsViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Legal.ViewModels;

namespace CytaVex.Modules.Legal.Views;

public partial class LegalChainsPage : ReactiveUserControl<LegalChainsViewModel>
{
    /// <summary>
    /// InitializeComponent loads the paired AXAML markup.
    /// </summary>
    public LegalChainsPage() => InitializeComponent();
}
