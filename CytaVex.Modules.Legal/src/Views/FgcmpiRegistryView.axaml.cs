/*
 * Avalonia control showing the registry, typed through ReactiveUI to FgcmpiRegistryViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Legal.ViewModels;

namespace CytaVex.Modules.Legal.Views;

public partial class FgcmpiRegistryView : ReactiveUserControl<FgcmpiRegistryViewModel>
{
    public FgcmpiRegistryView()
    {
        // Loads the paired AXAML markup, so the named controls exist before use.
        InitializeComponent();
    }
}
