/*
 * Avalonia user control whose ViewModel property is typed to MortgageRegistryViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Legal.ViewModels;

namespace CytaVex.Modules.Legal.Views;

public partial class MortgageRegistryView : ReactiveUserControl<MortgageRegistryViewModel>
{
    /// <summary>
    /// InitializeComponent loads the paired AXAML markup that defines this control's content.
    /// </summary>
    public MortgageRegistryView() => InitializeComponent();
}
