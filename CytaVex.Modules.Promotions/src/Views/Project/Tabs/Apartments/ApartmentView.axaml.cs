using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;
using ReactiveUI;
using System.Reactive.Disposables;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;

/// <summary>
/// All behaviour lives in the markup; ReactiveUserControl supplies the typed ViewModel property.
/// </summary>
public partial class ApartmentView : ReactiveUserControl<ApartmentViewModel>
{
    /// <summary>
    /// Constructeur - initialise la vue du détail d'un appartement
    /// </summary>
    public ApartmentView()
    {
        // InitializeComponent loads the AXAML layout; it must run before any named control or
        // binding in this view is used.
        InitializeComponent();
    }
}
