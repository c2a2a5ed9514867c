using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Purchases.ViewModels;

namespace CytaVex.Modules.Purchases.Views;

/// <summary>
/// Page de liste des contrats-cadres.
/// </summary>
public partial class FrameworkContractsPage : ReactiveUserControl<FrameworkContractsViewModel>
{
    /// <summary>
    /// Initialise une nouvelle instance de la page des contrats-cadres.
    /// </summary>
    public FrameworkContractsPage()
    {
        // Builds the visual tree from the AXAML; its bindings resolve against
        // FrameworkContractsViewModel once it becomes the DataContext.
        InitializeComponent();
    }
}
