using Avalonia.ReactiveUI;
using CytaVex.Modules.Legal.ViewModels;

namespace CytaVex.Modules.Legal.Views;

/// <summary>The notaries directory: the list, and the form to add or edit one.</summary>
public partial class NotaryRegistryView : ReactiveUserControl<NotaryRegistryViewModel>
{
    public NotaryRegistryView()
    {
        InitializeComponent();
    }
}
