using Avalonia.ReactiveUI;
using CytaVex.Modules.Legal.ViewModels;

namespace CytaVex.Modules.Legal.Views;

/// <summary>The record of one legal chain: notary, steps to advance or revert, deed, closure.</summary>
public partial class LegalChainDetailView : ReactiveUserControl<LegalChainDetailViewModel>
{
    public LegalChainDetailView()
    {
        InitializeComponent();
    }
}
