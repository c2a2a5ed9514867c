using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CytaVex.Modules.Chantier.Views;

/// <summary>
/// Code-behind of the "Actes" (PV & receptions) view. All markup lives in the XAML; the
/// code-behind carries no logic (MVVM).
/// </summary>
public partial class SiteActsView : UserControl
{
    /// <summary>Initializes the component from its compiled XAML.</summary>
    public SiteActsView()
    {
        // No DataContext is set here; the reflection bindings resolve once one is assigned.
        this.InitializeComponent();
    }
}
